// Stand-in for the Unity engine (immediate-mode GUI: GUI, GUILayout, GUIStyle, GUIContent, GUIUtility, Event,
// TextEditor): styles and contents keep their values; nothing is drawn and no control is ever clicked.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Used = 12,
		Ignore = 11
	}

	// No input ever arrives, so the current event is always an empty layout pass.
	public sealed class Event
	{
		static Event currentEvent = new Event();

		public static Event current
		{
			get { return currentEvent; }
			// Assigning null gives a fresh empty event, so current is never null in this stub,
			// unlike Unity, where it is null outside GUI code.
			set { currentEvent = value ?? new Event(); }
		}

		public EventType type { get; set; } = EventType.Layout;

		public KeyCode keyCode { get; set; }

		public char character { get; set; }

		public int button { get; set; }

		public Vector2 mousePosition { get; set; }

		public Vector2 delta { get; set; }

		public bool shift { get; set; }

		public bool control { get; set; }

		public bool alt { get; set; }

		public void Use()
		{
			type = EventType.Used;
		}
	}

	public class GUIContent
	{
		public static readonly GUIContent none = new GUIContent("");

		public GUIContent()
		{
			text = "";
			tooltip = "";
		}

		public GUIContent(string text) : this(text, "")
		{
		}

		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}

		public string text { get; set; }

		public string tooltip { get; set; }

		public Texture image { get; set; }
	}

	public sealed class GUIStyleState
	{
		public Texture2D background { get; set; }

		public Color textColor { get; set; } = Color.black;
	}

	public sealed class Font : Object
	{
		public int fontSize { get; set; }
	}

	public sealed class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();

		public Font font { get; set; }

		public int fontSize { get; set; }

		public TextAnchor alignment { get; set; }

		// Nothing is laid out; a line of text counts as 16 units high and 8 per character wide.
		public Vector2 CalcSize(GUIContent content)
		{
			int size = fontSize > 0 ? fontSize : 16;
			return new Vector2((content.text ?? "").Length * size / 2f, size);
		}

		/// <summary>
		/// The width is ignored, so the height is always that of one line and text never wraps;
		/// Unity's CalcHeight wraps the content to the given width when the style wraps words.
		/// </summary>
		public float CalcHeight(GUIContent content, float width)
		{
			return CalcSize(content).y;
		}
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static Color backgroundColor { get; set; } = Color.white;

		public static bool enabled { get; set; } = true;

		public static int depth { get; set; }

		public static void Label(Rect position, string text)
		{
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
		}

		public static bool Button(Rect position, string text)
		{
			return false;
		}

		public static string TextField(Rect position, string text)
		{
			return text;
		}

		public static void SetNextControlName(string name)
		{
		}

		public static void FocusControl(string name)
		{
		}
	}

	public class GUILayout
	{
		public static void BeginArea(Rect screenRect)
		{
		}

		public static void BeginArea(Rect screenRect, GUIStyle style)
		{
		}

		public static void EndArea()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
		{
		}

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return text;
		}
	}

	public class GUIUtility
	{
		static readonly Dictionary<KeyValuePair<Type, int>, object> stateObjects = new Dictionary<KeyValuePair<Type, int>, object>();

		public static int keyboardControl { get; set; }

		// The system clipboard is not reached; the buffer lives as long as the program.
		public static string systemCopyBuffer { get; set; } = "";

		public static object GetStateObject(Type t, int controlID)
		{
			var key = new KeyValuePair<Type, int>(t, controlID);
			object state;
			if (!stateObjects.TryGetValue(key, out state))
			{
				state = Activator.CreateInstance(t);
				stateObjects[key] = state;
			}
			return state;
		}
	}

	public class TextEditor
	{
		public string text { get; set; } = "";

		public int cursorIndex { get; set; }

		public int selectIndex { get; set; }
	}
}
