/*
 * Gives a UI element a tooltip. Pointer enter asks EvilUI to create one for this provider, and
 * pointer exit or disabling the element asks it to remove it. FillMouseOver and UpdateMouseOver
 * both copy the four texts from the virtual properties, so subclasses only override those;
 * MouseOverProvider takes them from localized entries set in the editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Seltalia.Client
{
	/// <summary>
	/// A UI element that shows a tooltip while the pointer is over it; subclasses give its texts.
	/// </summary>
	public abstract class MouseOverProviderBase : MonoBehaviour, IMouseOverProvider, IPointerEnterHandler, IPointerExitHandler
	{
		public virtual string Title { get { return string.Empty; } }
		public virtual string Description { get { return string.Empty; } }
		public virtual string Effects { get { return string.Empty; } }
		public virtual string Error { get { return string.Empty; } }

		public void FillMouseOver(MouseOver mouseOver)
		{
			UpdateMouseOver(mouseOver);
		}

		public void UpdateMouseOver(MouseOver mouseOver)
		{
			mouseOver.Title = Title;
			mouseOver.Description = Description;
			mouseOver.Effects = Effects;
			mouseOver.Error = Error;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			EvilUI.CreateMouseOver(this);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			EvilUI.DestroyMouseOver(this);
		}

		/// <summary>
		/// Disabling also removes the tooltip, so this does not rely on a pointer exit arriving for
		/// an element that was hidden under the pointer.
		/// </summary>
		protected virtual void OnDisable()
		{
			EvilUI.DestroyMouseOver(this);
		}
	}

	/// <summary>Tooltip with localized texts set in the editor.</summary>
	public class MouseOverProvider : MouseOverProviderBase
	{
		public LocaSerializable title;
		public LocaSerializable description;
		public LocaSerializable effects;
		public LocaSerializable error;

		public override string Title { get { return Text(title); } }
		public override string Description { get { return Text(description); } }
		public override string Effects { get { return Text(effects); } }
		public override string Error { get { return Text(error); } }

		static string Text(LocaSerializable loca)
		{
			// A missing or invalid entry gives an empty text, and MouseOver hides a section whose
			// text is empty.
			return loca == null || !loca.Valid ? string.Empty : Seltalia.Internal.Client.LocaManager.Get(loca);
		}
	}
}
