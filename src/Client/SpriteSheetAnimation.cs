/*
 * Animates a sprite sheet by moving this RectTransform to the next cell at most fps times per
 * second, wrapping after spriteCount cells.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public class SpriteSheetAnimation : MonoBehaviour
	{
		public int spriteCount;
		public int columns;
		public int rows;
		public Vector2 spriteSize;
		public int fps=60;
		private RectTransform rectTransform;
		private float lastFrame;
		private int currentSprite;

		private void OnEnable()
		{
			rectTransform = GetComponent<RectTransform>();
		}

		private void Update()
		{
			// An fps of 0 gives interval 0, so the sheet advances on every Update.
			float interval = fps != 0 ? 1f / fps : 0;
			if (Time.time - lastFrame < interval) return;
			lastFrame = Time.time;

			// Cells run left to right, then down; for example, sprite 5 with 4 columns is row 1,
			// column 1.
			int row = columns != 0 ? currentSprite / columns : 0;
			int column = columns != 0 ? currentSprite % columns : 0;
			rectTransform.anchoredPosition = new Vector2(-column * spriteSize.x, row * spriteSize.y);
			currentSprite = spriteCount != 0 ? (currentSprite + 1) % spriteCount : 0;
		}

	}
}
