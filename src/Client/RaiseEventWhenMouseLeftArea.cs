/*
 * Invokes onEvent once the pointer has stayed outside this UI element for delay seconds.
 * Re-entering before then stops the pending Raise coroutine, so brief exits raise nothing.
 */
using System.Collections;
using UnityEngine;

namespace Seltalia.Client
{
    internal class RaiseEventWhenMouseLeftArea : MonoBehaviour, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IPointerEnterHandler
    {
        public RectTransform area;
        public float delay;
        public UnityEngine.Events.UnityEvent onEvent;

        public void StartDelay()
        {
            // Starting by name is what lets StopCoroutine("Raise") cancel it; each exit starts
            // another coroutine.
            StartCoroutine("Raise");
        }

        public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            StartDelay();
        }

        public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            StopCoroutine("Raise");
        }

        private IEnumerator Raise()
        {
            yield return new WaitForSeconds(delay);

            onEvent.Invoke();

            yield break;
        }
    }
}
