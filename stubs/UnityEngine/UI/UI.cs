// Stand-in for the Unity engine (UnityEngine.UI): graphics keep their colours, sprites, textures and text
// and draw nothing; selectables keep their values and fire their events when set by code or clicked
// through ExecuteEvents, as in the engine.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface ICanvasElement
	{
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(CanvasRenderer))]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour, ICanvasElement
	{
		Color graphicColor = Color.white;

		public virtual Color color
		{
			get { return graphicColor; }
			set
			{
				graphicColor = value;
				SetVerticesDirty();
			}
		}

		public virtual Material material { get; set; }

		/// <summary>
		/// This gives null, whereas Unity's Graphic gives its built-in white texture. The Image and
		/// RawImage overrides below also give null when they have nothing to show.
		/// </summary>
		public virtual Texture mainTexture
		{
			get { return null; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		// Nothing is drawn, so no graphic ever gets a place in the drawing order.
		public int depth
		{
			get { return -1; }
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		// There is no tween: the target alpha is reached at once.
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			var canvasRenderer = GetComponent<CanvasRenderer>();
			if (canvasRenderer != null)
			{
				canvasRenderer.SetAlpha(alpha);
			}
		}

		// Nothing is drawn, so no mesh is ever rebuilt.
		public virtual void SetVerticesDirty()
		{
		}

		public virtual void SetNativeSize()
		{
		}

		protected virtual void OnPopulateMesh(Mesh m)
		{
			m.Clear();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		public enum Type
		{
			Simple = 0,
			Sliced = 1,
			Tiled = 2,
			Filled = 3
		}

		float amount = 1f;
		Sprite spriteOverride;

		public Sprite sprite { get; set; }

		// As in the engine, the sprite shown: the override when there is one, else the sprite.
		public Sprite overrideSprite
		{
			get { return spriteOverride == null ? sprite : spriteOverride; }
			set { spriteOverride = value; }
		}

		public Type type { get; set; }

		public float fillAmount
		{
			get { return amount; }
			set { amount = Mathf.Clamp01(value); }
		}

		public override Texture mainTexture
		{
			get
			{
				Sprite s = overrideSprite;
				return s != null ? s.texture : null;
			}
		}

		public override void SetNativeSize()
		{
			Sprite s = overrideSprite;
			if (s != null && rectTransform != null)
			{
				rectTransform.anchorMax = rectTransform.anchorMin;
				rectTransform.sizeDelta = new Vector2(s.rect.width, s.rect.height);
			}
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }

		public override Texture mainTexture
		{
			get { return texture; }
		}
	}

	public class Text : MaskableGraphic
	{
		string value = "";

		public virtual string text
		{
			get { return value; }
			set
			{
				this.value = value ?? "";
				SetVerticesDirty();
			}
		}

		public Font font { get; set; }

		public int fontSize { get; set; } = 14;

		public TextAnchor alignment { get; set; }

		// No glyphs are laid out; a character counts as half the font size wide, a line as the font size high.
		public virtual float preferredWidth
		{
			get
			{
				float widest = 0f;
				foreach (string line in value.Split('\n'))
				{
					widest = Mathf.Max(widest, line.Length * fontSize * 0.5f);
				}
				return widest;
			}
		}

		public virtual float preferredHeight
		{
			get { return value.Split('\n').Length * fontSize; }
		}

		public virtual float minWidth
		{
			get { return 0f; }
		}

		public virtual float minHeight
		{
			get { return 0f; }
		}

		public virtual float flexibleWidth
		{
			get { return -1f; }
		}

		public virtual float flexibleHeight
		{
			get { return -1f; }
		}

		public virtual int layoutPriority
		{
			get { return 0; }
		}
	}

	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public bool interactable { get; set; } = true;

		Graphic targetGraphic;

		public Image image
		{
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		/// <summary>
		/// Only the flag is checked. Unity also treats a selectable as not interactable when a
		/// parent CanvasGroup has interactable set to false.
		/// </summary>
		public virtual bool IsInteractable()
		{
			return interactable;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(gameObject);
			}
		}

		/// <summary>
		/// These handlers do nothing, so no colour tint, sprite swap or animation transition is
		/// applied on press or hover, as Unity would.
		/// </summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{
		}

		public virtual void OnPointerExit(PointerEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				onClick.Invoke();
			}
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool on;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		/// <summary>
		/// The graphic is only stored: switching isOn never shows or hides it, whereas Unity fades
		/// it in or out.
		/// </summary>
		public Graphic graphic { get; set; }

		public bool isOn
		{
			get { return on; }
			set
			{
				if (on == value)
				{
					return;
				}
				on = value;
				onValueChanged.Invoke(on);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
			{
				isOn = !isOn;
			}
		}
	}

	public class Slider : Selectable
	{
		public enum Direction
		{
			LeftToRight = 0,
			RightToLeft = 1,
			BottomToTop = 2,
			TopToBottom = 3
		}

		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		float current;
		float min;
		float max = 1f;
		bool whole;

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		public Direction direction { get; set; }

		public float minValue
		{
			get { return min; }
			set
			{
				min = value;
				Set(current);
			}
		}

		public float maxValue
		{
			get { return max; }
			set
			{
				max = value;
				Set(current);
			}
		}

		public bool wholeNumbers
		{
			get { return whole; }
			set
			{
				whole = value;
				Set(current);
			}
		}

		public virtual float value
		{
			get { return whole ? Mathf.Round(current) : current; }
			set { Set(value); }
		}

		void Set(float input)
		{
			float v = Mathf.Clamp(input, min, max);
			if (whole)
			{
				v = Mathf.Round(v);
			}
			if (current == v)
			{
				return;
			}
			current = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction
		{
			LeftToRight = 0,
			RightToLeft = 1,
			BottomToTop = 2,
			TopToBottom = 3
		}

		[Serializable]
		public class ScrollEvent : UnityEvent<float>
		{
		}

		float current;
		float barSize = 0.2f;

		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

		public Direction direction { get; set; }

		public int numberOfSteps { get; set; }

		public float size
		{
			get { return barSize; }
			set { barSize = Mathf.Clamp01(value); }
		}

		public float value
		{
			get
			{
				if (numberOfSteps > 1)
				{
					return Mathf.Round(current * (numberOfSteps - 1)) / (numberOfSteps - 1);
				}
				return current;
			}
			set
			{
				float v = Mathf.Clamp01(value);
				if (current == v)
				{
					return;
				}
				current = v;
				onValueChanged.Invoke(this.value);
			}
		}
	}

	public class InputField : Selectable
	{
		public enum CharacterValidation
		{
			None = 0,
			Integer = 1,
			Decimal = 2,
			Alphanumeric = 3,
			Name = 4,
			EmailAddress = 5
		}

		[Serializable]
		public class SubmitEvent : UnityEvent<string>
		{
		}

		[Serializable]
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		string value = "";

		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		public Text textComponent { get; set; }

		public Graphic placeholder { get; set; }

		public int characterLimit { get; set; }

		public CharacterValidation characterValidation { get; set; }

		public string text
		{
			get { return value; }
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit)
				{
					v = v.Substring(0, characterLimit);
				}
				if (this.value == v)
				{
					return;
				}
				this.value = v;
				if (textComponent != null)
				{
					textComponent.text = v;
				}
				onValueChanged.Invoke(v);
			}
		}

		// There is no keyboard focus to give.
		public void ActivateInputField()
		{
		}
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public enum ScreenMatchMode
		{
			MatchWidthOrHeight = 0,
			Expand = 1,
			Shrink = 2
		}

		public ScreenMatchMode screenMatchMode { get; set; }
	}
}
