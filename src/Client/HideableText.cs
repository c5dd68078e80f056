/*
 * A UI Text that can be hidden without being disabled: while Visible is false no text geometry is
 * produced, and each real change of Visible rebuilds the mesh and raises onVisibleChanged with the
 * new value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

namespace Seltalia.Client
{
	public class HideableText : Text
	{
		[Serializable]
		public class UnityEventBool : UnityEvent<bool>
		{
		}

		[SerializeField]
		public UnityEventBool onVisibleChanged;

		[SerializeField]
		private bool visible = true;

		public bool Visible {
			get {
				return visible;
			}
			set {
				if (visible != value) {
					visible = value;
					// Forces OnPopulateMesh to run again.
					SetVerticesDirty ();
					onVisibleChanged.Invoke (value);
				}
			}
		}

		public void SetVisible (bool hidden)
		{
			Visible = hidden;
		}

		protected override void OnPopulateMesh (Mesh toFill)
		{
			if (!visible) {
				return;
			}

			base.OnPopulateMesh (toFill);
		}
	}
}
