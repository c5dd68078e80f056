// Stand-in for the Unity engine (Canvas, CanvasGroup, CanvasRenderer, RectTransform, Sprite): they keep the
// values set on them and draw nothing. RectTransform works out its rectangle from anchors, size and pivot.
namespace UnityEngine
{
	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode { get; set; }

		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;

		public bool interactable { get; set; } = true;

		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class CanvasRenderer : Component
	{
		float alpha = 1f;

		public Color color { get; set; } = Color.white;

		public bool cull { get; set; }

		public void SetAlpha(float alpha)
		{
			this.alpha = alpha;
		}

		public void Clear()
		{
		}
	}

	public class RectTransform : Transform
	{
		public enum Axis
		{
			Horizontal = 0,
			Vertical = 1
		}

		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition { get; set; }

		public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

		Vector2 ParentSize
		{
			get
			{
				var p = parent as RectTransform;
				// With no RectTransform parent, the parent size counts as zero, so a root canvas's
				// rect is just its sizeDelta (100 by 100 by default). Unity sizes a screen-space
				// canvas to the screen.
				return p != null ? p.rect.size : Vector2.zero;
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 size = Vector2.Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}

		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, pivot);
			}
		}

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 delta = sizeDelta;
			int i = (int)axis;
			delta[i] = size - ParentSize[i] * (anchorMax[i] - anchorMin[i]);
			sizeDelta = delta;
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		public Rect rect { get; private set; }

		public Vector2 pivot { get; private set; }

		float pixelsPerUnit = 100f;

		public Bounds bounds
		{
			get
			{
				var size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				var center = new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
		{
			return new Sprite
			{
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit
			};
		}
	}
}
