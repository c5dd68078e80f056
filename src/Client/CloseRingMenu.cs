/*
 * Closes the assigned ring menu without submitting when a left-button press on this element is
 * followed by a click.
 */
using NGUI;
namespace Seltalia.Client {
	/// <summary>
	/// Attach to a button so it closes its parent RingMenu.
	/// </summary>
	public class CloseRingMenu : UIBehaviour {


		public RingMenu menu;


		private bool started_;
		private bool pressed_;

		private MouseButton mouseButton = MouseButton.Left;

		public override InputResult OnMouseButtonDown(MouseEventArgs e)
		{
			if(enabled && ((e.buttons & mouseButton) != 0))
			{
				pressed_ = true;
				return InputResult.Completed;
			}
			return base.OnMouseButton(e);
		}

		public override InputResult OnMouseButtonUp(MouseEventArgs e)
		{
			if(enabled && ((e.buttons & mouseButton) != 0))
			{
				return InputResult.Completed;
			}
			return base.OnMouseButtonUp(e);
		}

		public override InputResult OnClick()
		{
			// A click counts only after a matching press here; the flag is cleared so one press
			// closes the menu once.
			if(pressed_)
			{
				pressed_ = false;
				menu.CloseNoSubmit();
				return InputResult.Completed;
			}
			return base.OnClick();
		}
	}
}
