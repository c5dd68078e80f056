/*
 * Scales the transform uniformly in x and y by the ratio of screen width to ScreenWidth and
 * reapplies it when the width changes. Before a scene save in the editor, the scale is reset to
 * one.
 */
using UnityEngine;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class ScaleToScreenWidth : MonoBehaviour 
	{
		public static float ScreenWidth = 1920;

		private void OnEnable()
		{
			EditorSaveEvents.OnBeforeSceneSave += ZeroTransform;
		}

		private void ZeroTransform()
		{
			transform.localScale = Vector3.one;
		}

		private void OnDisable()
		{
			EditorSaveEvents.OnBeforeSceneSave -= ZeroTransform;
		}

		float width;
		private void Start()
		{
			// Example: a 1280-pixel-wide screen gives 1280 / 1920 ≈ 0.667.
			float scale = Screen.width/ScreenWidth;
			transform.localScale = new Vector3(scale, scale, 1);
			width = Screen.width;
		}
		private void Update ()
		{
			if (Screen.width != width)
			{
				float scale = Screen.width / ScreenWidth;
				transform.localScale = new Vector3(scale, scale, 1);
				width = Screen.width;
			}
		}
	}
}
