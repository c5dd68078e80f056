using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Draws the object with an outline while Highlighted: its renderers get the outline keyword
	/// of their shaders.
	/// </summary>
	public class OutlineHighlight : MonoBehaviour
	{
		const string Keyword = "OUTLINE_ON";

		bool highlighted;

		public bool Highlighted
		{
			get { return highlighted; }
			set
			{
				if (highlighted == value)
					return;
				highlighted = value;
				foreach (var r in GetComponentsInChildren<Renderer>())
					foreach (var m in r.materials)
					{
						if (value)
							m.EnableKeyword(Keyword);
						else
							m.DisableKeyword(Keyword);
					}
			}
		}

		void OnDisable()
		{
			Highlighted = false;
		}
	}
}
