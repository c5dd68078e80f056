using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The tooltip EvilUI shows for the object under the mouse: a title, a description, an effects
	/// and an error section. A section without text is hidden.
	/// </summary>
	public class MouseOver : MonoBehaviour
	{
		[SerializeField] private Object titleLabel;
		[SerializeField] private Object descriptionLabel;
		[SerializeField] private Object effectsLabel;
		[SerializeField] private Object errorLabel;

		string title = string.Empty;
		string description = string.Empty;
		string effects = string.Empty;
		string error = string.Empty;

		public string Title { get { return title; } set { title = Show(titleLabel, value); } }
		public string Description { get { return description; } set { description = Show(descriptionLabel, value); } }
		public string Effects { get { return effects; } set { effects = Show(effectsLabel, value); } }
		public string Error { get { return error; } set { error = Show(errorLabel, value); } }

		public bool HasEffects { get { return !string.IsNullOrEmpty(effects); } }
		public bool HasError { get { return !string.IsNullOrEmpty(error); } }

		/// <summary>Adds a line to the effects.</summary>
		public void AppendEffects(string text)
		{
			Effects = HasEffects ? effects + "\n" + text : text;
		}

		/// <summary>Adds a line to the errors.</summary>
		public void AppendError(string text)
		{
			Error = HasError ? error + "\n" + text : text;
		}

		static string Show(Object label, string text)
		{
			text = text ?? string.Empty;
			var target = new UpgradeToTMPro(label);
			if (target.IsSet)
			{
				target.s_text(text);
				var comp = label as Component;
				if (comp != null)
					comp.gameObject.SetActive(text.Length > 0);
			}
			return text;
		}
	}
}
