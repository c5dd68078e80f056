// Stand-in for the Unity engine (UnityEngine.EventSystems): the handler interfaces, event data and
// ExecuteEvents, which calls the handlers a target object carries as the engine does. The event system
// receives no pointer or key input of its own.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// BaseEventData ignores the EventSystem passed to its constructor, whereas Unity keeps it for
	/// the event data's input module and selection members.
	/// </summary>
	public interface IEventSystemHandler
	{
	}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}

	public interface IScrollHandler : IEventSystemHandler
	{
		void OnScroll(PointerEventData eventData);
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem)
		{
		}

		public bool used { get; private set; }

		public void Use()
		{
			used = true;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}

		public InputButton button { get; set; }

		public Vector2 position { get; set; }

		public Vector2 delta { get; set; }

		public Vector2 scrollDelta { get; set; }

		public int clickCount { get; set; }

		public float clickTime { get; set; }

		public bool dragging { get; set; }
	}

	public class UIBehaviour : MonoBehaviour
	{
		protected virtual void OnEnable()
		{
		}

		protected virtual void OnDisable()
		{
		}

		public virtual bool IsActive()
		{
			return isActiveAndEnabled;
		}
	}

	public class EventSystem : UIBehaviour
	{
		static EventSystem currentSystem;
		GameObject selected;

		public static EventSystem current
		{
			get { return currentSystem; }
			set { currentSystem = value; }
		}

		// No pointer exists, so it is never over a user interface object.
		public bool IsPointerOverGameObject()
		{
			return false;
		}

		public bool IsPointerOverGameObject(int pointerId)
		{
			return false;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			// Only stores the object; Unity also sends deselect and select events to the old and
			// new objects when the selection changes.
			this.selected = selected;
		}

		protected override void OnEnable()
		{
			if (currentSystem == null)
			{
				currentSystem = this;
			}
		}

		protected override void OnDisable()
		{
			if (currentSystem == this)
			{
				currentSystem = null;
			}
		}
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static readonly EventFunction<IPointerEnterHandler> pointerEnterHandler = (h, e) => h.OnPointerEnter((PointerEventData)e);
		public static readonly EventFunction<IPointerExitHandler> pointerExitHandler = (h, e) => h.OnPointerExit((PointerEventData)e);
		public static readonly EventFunction<IPointerDownHandler> pointerDownHandler = (h, e) => h.OnPointerDown((PointerEventData)e);
		public static readonly EventFunction<IPointerUpHandler> pointerUpHandler = (h, e) => h.OnPointerUp((PointerEventData)e);
		public static readonly EventFunction<IPointerClickHandler> pointerClickHandler = (h, e) => h.OnPointerClick((PointerEventData)e);

		// Calls the handler on every active and enabled component of the target that implements T;
		// true when there was at least one.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null)
			{
				return false;
			}
			var handlers = new List<T>();
			foreach (var c in target.GetComponents<Component>())
			{
				var behaviour = c as Behaviour;
				if (c is T && (behaviour == null || behaviour.isActiveAndEnabled))
				{
					handlers.Add((T)(object)c);
				}
			}
			foreach (var h in handlers)
			{
				// An exception thrown by a handler ends this loop and skips the remaining
				// handlers, whereas Unity catches and logs it and goes on.
				functor(h, eventData);
			}
			return handlers.Count > 0;
		}
	}

	public class EventTrigger : MonoBehaviour
	{
	}
}
