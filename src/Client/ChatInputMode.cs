/*
 * Acts as a filter that swallows input while the chat log is open. Every key, button and axis
 * event returns Completed, so no later mode reacts to typing. KeyDown also lets Escape or Return
 * close the log and Page Up/Down scroll it. When the log is hidden and the game is not paused,
 * Return opens it.
 */
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client {
	public class ChatInputMode : InputMode {
		public ChatInputMode ()
		{
		}

		public override InputResult Key (KeyCode key)
		{
			if (ChatLog.IsVisible) {
				return InputResult.Completed;
			}
			return base.Key (key);
		}

		public override InputResult KeyUp (KeyCode key)
		{
			if (ChatLog.IsVisible) {
				return InputResult.Completed;
			}
			return base.KeyUp(key);
		}

		public override InputResult KeyDown (KeyCode key)
		{
			if (ChatLog.IsVisible) {
				if (key == KeyCode.Escape || key == KeyCode.Return)
					ChatLog.Hide();
				if (key == KeyCode.PageUp)
					ChatLog.ScrollUp();
				if (key == KeyCode.PageDown)
					ChatLog.ScrollDown();
				return InputResult.Completed;
			} else {
				if (!UtilsClient.IsPaused && key == KeyCode.Return) {
					// Passes the negated Shift state to Show. If Show returns false, Return goes
					// on to the base handler.
					if (ChatLog.Show (!ShiftPressed()))
						return InputResult.Completed;
				} 
			}
			return base.KeyDown (key);
		}

		public override InputResult Button (string button)
		{
			if (ChatLog.IsVisible) {
				return InputResult.Completed;
			}
			return base.Button (button);
		}

		public override InputResult ButtonDown (string button)
		{
			if (ChatLog.IsVisible) {
				return InputResult.Completed;
			}
			return base.ButtonDown (button);
		}

		public override InputResult ButtonUp (string button)
		{
			if (ChatLog.IsVisible) {
				return InputResult.Completed;
			}
			return base.ButtonUp (button);
		}

		public override InputResult Axis (AxisEventArgs e)
		{
			if (ChatLog.IsVisible) {
				return InputResult.Completed;
			}
			return base.Axis (e);
		}
	}
}
