/*
 * Abstract base that gives UI components default replies to mouse, keyboard and per-frame input
 * through virtual handlers, so subclasses override only the events they handle. The mouse handlers
 * return InputResult.Completed by default, while the keyboard handlers and OnUpdate return
 * InputResult.Nothing. A component that overrides nothing therefore answers mouse events and key
 * events differently. Two protected helpers check modifier keys through Unity's Input.
 */
using UnityEngine;
using Seltalia.Client;

namespace NGUI
{
	//==========
	// Base class for all UI that want to react to mouse events.
	//==========
	public abstract class UIBehaviour : EvilBehaviour
	{
		#region Properties

		#endregion Properties

		#region Methods

		#region Mouse Input Methods

		public virtual InputResult OnClick()
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnDoubleClick()
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnHoverEnter()
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnHover()
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnHoverExit()
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnDrag(MouseEventArgs e)
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnDrop(GameObject target)
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnSelect(bool selected)
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnActivate(bool activated)
		{
			return InputResult.Completed;
		}

		/// <summary>
		/// The only handler with no InputResult; its default does nothing.
		/// </summary>
		public virtual void OnReset()
		{

		}

		public virtual InputResult OnMouseButton(MouseEventArgs e)
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnMouseButtonDown(MouseEventArgs e)
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnMouseButtonUp(MouseEventArgs e)
		{
			return InputResult.Completed;
		}

		public virtual InputResult OnMouseMove(MouseEventArgs e)
		{
			return InputResult.Completed;
		}

		#endregion Mouse Input Methods

		#region Keyboard Input Methods

		/// <summary>
		/// Keyboard defaults return Nothing, unlike the Completed of the mouse defaults above.
		/// </summary>
		public virtual InputResult OnKeyDown(KeyCode key)
		{
			return InputResult.Nothing;
		}

		public virtual InputResult OnKey(KeyCode key)
		{
			return InputResult.Nothing;
		}

		public virtual InputResult OnKeyUp(KeyCode key)
		{
			return InputResult.Nothing;
		}

		#endregion Keyboard Input Methods

		public virtual InputResult OnUpdate()
		{
			return InputResult.Nothing;
		}

		/// <summary>
		/// Either the left or the right key counts, and Input.GetKey reports whether it is held
		/// during the current frame.
		/// </summary>
		protected bool ControlPressed()
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		}

		protected bool ShiftPressed()
		{
			return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		}

		#endregion Methods
	}
}
