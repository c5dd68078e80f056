using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
	/// <summary>A count on the resource panel that is clicked to go through the units it counts (its listeners do the going).</summary>
	public class PlayerStatsCycler : MonoBehaviour, IPointerClickHandler
	{
		public UnityEvent onClick = new UnityEvent();

		public void OnPointerClick(PointerEventData eventData)
		{
			onClick.Invoke();
		}
	}
}
