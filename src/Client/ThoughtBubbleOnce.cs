/*
 * Shows a single bubble that follows a target's head. The coroutine opens the bubble, closes it
 * after defaultDuration seconds (5 by default), and destroys the object 3 seconds later, while
 * Update repositions it every frame.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;


namespace Seltalia.Client {
	internal class ThoughtBubbleOnce : MonoBehaviour  {
        public Animator bubbleAnimator;
        public Image activityIcon;
        public GameObject bubbleTarget;
        public float defaultDuration = 5f;
        public Vector3 delta = 50f * Vector3.up;


        private IEnumerator Start() {
			bubbleAnimator.SetBool(ThoughtBubble.parameterEnabled, true);
			yield return new WaitForSeconds(defaultDuration);
            bubbleAnimator.SetBool(ThoughtBubble.parameterEnabled, false);
            yield return new WaitForSeconds(3f);
            Object.Destroy(gameObject);
		}


		private void Update() {
			RectTransform rectTransform = (RectTransform)transform;
			Vector3 basePos = ThoughtBubble.positionAboveHead.GetPosition(bubbleTarget);
			bool hasBaseFacing;
			Vector3 screenPos = EvilUI.WorldToGUIPoint(basePos, out hasBaseFacing);
			rectTransform.anchoredPosition = screenPos +
				delta;
		}
	}
}
