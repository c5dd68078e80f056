// Stand-in for the Unity editor's scripting API: the program runs without the editor, so there is no
// asset database, selection, scene view or prefab link. These classes keep what is set on them, find no
// assets and draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class MenuItem : Attribute
	{
		public MenuItem(string itemName)
		{
			menuItem = itemName;
		}

		public MenuItem(string itemName, bool isValidateFunction) : this(itemName)
		{
			validate = isValidateFunction;
		}

		public string menuItem;
		public bool validate;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class InitializeOnLoadAttribute : Attribute
	{
	}

	public enum ImportAssetOptions
	{
		Default = 0,
		ForceUpdate = 1
	}

	public enum PrefabType
	{
		None = 0,
		Prefab = 1,
		ModelPrefab = 2,
		PrefabInstance = 3,
		ModelPrefabInstance = 4,
		MissingPrefabInstance = 5,
		DisconnectedPrefabInstance = 6,
		DisconnectedModelPrefabInstance = 7
	}

	public enum HierarchyType
	{
		Assets = 1,
		GameObjects = 2
	}

	public sealed class PropertyModification
	{
		public Object target;
		public string propertyPath;
		public string value;
		public Object objectReference;
	}

	public sealed class EditorApplication
	{
		public delegate void CallbackFunction();

		static bool? playing;

		public static CallbackFunction update;
		public static CallbackFunction hierarchyWindowChanged;

		// The engine calls update at the end of every frame.
		static EditorApplication()
		{
			UnityEngine.StandIn.Engine.EditorUpdate = () =>
			{
				if (update != null)
					update();
			};
		}

		// The program itself is the running game: it counts as playing unless told otherwise.
		public static bool isPlaying
		{
			get { return playing ?? Application.isPlaying; }
			// Setting this only overrides what the getter reports, and null is never stored; in
			// Unity, setting isPlaying enters or leaves play mode.
			set { playing = value; }
		}

		public static bool isPlayingOrWillChangePlaymode
		{
			get { return isPlaying; }
		}

		public static bool isCompiling
		{
			get { return false; }
		}

		public static double timeSinceStartup
		{
			get { return Time.realtimeSinceStartup; }
		}

		public static string currentScene
		{
			get { return ""; }
		}
	}

	public sealed class EditorUtility
	{
		// Nothing is an asset on disk here: every object lives in the running scene.
		public static bool IsPersistent(Object target)
		{
			return false;
		}

		public static void SetDirty(Object target)
		{
		}

		public static Object InstanceIDToObject(int instanceID)
		{
			foreach (var o in Object.FindObjectsOfTypeAll(typeof(Object)))
			{
				if (o.GetInstanceID() == instanceID)
				{
					return o;
				}
			}
			return null;
		}

		// Copies the fields the engine would serialize (public ones and those marked SerializeField).
		public static void CopySerialized(Object source, Object dest)
		{
			// Fields are copied by reference, so lists and nested serializable objects end up
			// shared by source and dest. Unity's copy goes through serialization and gives dest
			// its own copies. The walk stops at the engine's own assembly, so data held in engine
			// base classes is not copied.
			for (Type t = source.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				if (!t.IsInstanceOfType(dest))
				{
					continue;
				}
				foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
					{
						f.SetValue(dest, f.GetValue(source));
					}
				}
			}
		}
	}

	public sealed class AssetDatabase
	{
		public static Object LoadAssetAtPath(string assetPath, Type type)
		{
			return null;
		}

		public static T LoadAssetAtPath<T>(string assetPath) where T : Object
		{
			return null;
		}

		public static Object[] LoadAllAssetsAtPath(string assetPath)
		{
			return new Object[0];
		}

		public static string GetAssetPath(Object assetObject)
		{
			return "";
		}

		public static string[] GetAllAssetPaths()
		{
			return new string[0];
		}

		public static string[] FindAssets(string filter)
		{
			return new string[0];
		}

		public static string GUIDToAssetPath(string guid)
		{
			return "";
		}

		public static string AssetPathToGUID(string path)
		{
			return "";
		}

		public static string GenerateUniqueAssetPath(string path)
		{
			// The path comes back unchanged even if it is taken, unlike Unity, which appends a
			// number to make it unique.
			return path;
		}

		public static void CreateAsset(Object asset, string path)
		{
		}

		public static void AddObjectToAsset(Object objectToAdd, string path)
		{
		}

		public static void AddObjectToAsset(Object objectToAdd, Object assetObject)
		{
		}

		public static bool CopyAsset(string path, string newPath)
		{
			return false;
		}

		public static void ImportAsset(string path, ImportAssetOptions options = ImportAssetOptions.Default)
		{
		}

		public static void Refresh()
		{
		}

		public static void SaveAssets()
		{
		}
	}

	public sealed class Unsupported
	{
		// Objects come from no asset file, so none has a local identifier in one.
		public static int GetLocalIdentifierInFile(int instanceID)
		{
			return 0;
		}
	}

	public sealed class AssetPreview
	{
		public static Texture2D GetAssetPreview(Object asset)
		{
			return null;
		}

		public static bool IsLoadingAssetPreviews()
		{
			return false;
		}
	}

	public sealed class EditorPrefs
	{
		/// <summary>
		/// Values live only in this dictionary for the run, unlike Unity, which keeps editor prefs
		/// across sessions.
		/// </summary>
		static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static bool GetBool(string key, bool defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) ? (bool)v : defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			values[key] = value;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) ? (string)v : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}
	}

	public sealed class Selection
	{
		static Object[] selected = new Object[0];

		public static Action selectionChanged;

		public static Object[] objects
		{
			get { return (Object[])selected.Clone(); }
			set
			{
				selected = value ?? new Object[0];
				if (selectionChanged != null)
				{
					selectionChanged();
				}
			}
		}

		public static Object activeObject
		{
			get { return selected.Length > 0 ? selected[0] : null; }
			set { objects = value != null ? new[] { value } : new Object[0]; }
		}

		public static GameObject activeGameObject
		{
			get
			{
				var c = activeObject as Component;
				return c != null ? c.gameObject : activeObject as GameObject;
			}
			set { activeObject = value; }
		}

		public static Transform activeTransform
		{
			get { return activeGameObject != null ? activeGameObject.transform : null; }
			set { activeObject = value != null ? value.gameObject : null; }
		}

		public static GameObject[] gameObjects
		{
			get
			{
				var result = new List<GameObject>();
				foreach (var o in selected)
				{
					var go = o as GameObject;
					if (go != null)
					{
						result.Add(go);
					}
				}
				return result.ToArray();
			}
		}

		public static bool Contains(Object obj)
		{
			return Array.IndexOf(selected, obj) >= 0;
		}
	}

	public sealed class DragAndDrop
	{
		static readonly Dictionary<string, object> data = new Dictionary<string, object>();

		public static Object[] objectReferences { get; set; } = new Object[0];

		public static object GetGenericData(string type)
		{
			object v;
			return data.TryGetValue(type, out v) ? v : null;
		}
	}

	// Without the editor, nothing is a prefab or linked to one.
	public sealed class PrefabUtility
	{
		public static PrefabType GetPrefabType(Object target)
		{
			return PrefabType.None;
		}

		public static Object GetPrefabParent(Object source)
		{
			return null;
		}

		public static GameObject FindPrefabRoot(GameObject source)
		{
			// This climbs to the top of the transform hierarchy, because nothing is a prefab here;
			// Unity stops at the prefab instance's own root, which need not be the scene root.
			Transform t = source.transform;
			while (t.parent != null)
			{
				t = t.parent;
			}
			return t.gameObject;
		}

		public static GameObject FindRootGameObjectWithSameParentPrefab(GameObject target)
		{
			return FindPrefabRoot(target);
		}

		public static Object InstantiatePrefab(Object target)
		{
			// This is a plain Instantiate, so the copy has no prefab link and gets Instantiate's
			// "(Clone)" name, unlike Unity's InstantiatePrefab.
			return Object.Instantiate(target);
		}

		public static void DisconnectPrefabInstance(Object targetObject)
		{
		}

		public static bool ResetToPrefabState(Object obj)
		{
			return false;
		}

		public static void RecordPrefabInstancePropertyModifications(Object targetObject)
		{
		}

		public static bool IsComponentAddedToPrefabInstance(Object source)
		{
			return false;
		}

		public static PropertyModification[] GetPropertyModifications(Object targetPrefab)
		{
			return null;
		}

		public static void SetPropertyModifications(Object targetPrefab, PropertyModification[] modifications)
		{
		}
	}

	public sealed class ObjectNames
	{
		// "m_fooBar" and "_fooBar" become "Foo Bar", as the inspector shows names.
		public static string NicifyVariableName(string name)
		{
			if (name.StartsWith("m_"))
			{
				name = name.Substring(2);
			}
			else if (name.StartsWith("_") || (name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1])))
			{
				name = name.Substring(1);
			}
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];
				if (i == 0)
				{
					sb.Append(char.ToUpperInvariant(c));
				}
				else
				{
					if (char.IsUpper(c) && (!char.IsUpper(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]))))
					{
						sb.Append(' ');
					}
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}

	public sealed class Handles
	{
		public static Color color { get; set; } = Color.white;

		public static void BeginGUI()
		{
		}

		public static void EndGUI()
		{
		}

		public static void DrawSolidDisc(Vector3 center, Vector3 normal, float radius)
		{
		}

		public static void DrawSolidRectangleWithOutline(Vector3[] verts, Color faceColor, Color outlineColor)
		{
		}
	}

	public sealed class HandleUtility
	{
		public static Vector2 WorldToGUIPoint(Vector3 world)
		{
			return Vector2.zero;
		}

		public static Ray GUIPointToWorldRay(Vector2 position)
		{
			return new Ray(Vector3.zero, Vector3.forward);
		}
	}

	public class SearchableEditorWindow : EditorWindow
	{
	}

	public class EditorWindow : ScriptableObject
	{
		public void Repaint()
		{
		}

		public void ShowNotification(GUIContent notification)
		{
		}
	}

	public class SceneView : SearchableEditorWindow
	{
		public delegate void OnSceneFunc(SceneView sceneView);

		public static OnSceneFunc onSceneGUIDelegate;

		// No scene view is ever open.
		public static ArrayList sceneViews { get; } = new ArrayList();

		public Camera camera { get; set; }

		public bool orthographic { get; set; }

		public static void RepaintAll()
		{
		}
	}

	public sealed class Undo
	{
		public delegate void UndoRedoCallback();

		public static UndoRedoCallback undoRedoPerformed;
	}

	public sealed class AnimationUtility
	{
		public static AnimationClip[] GetAnimationClips(GameObject gameObject)
		{
			var animation = gameObject.GetComponent<Animation>();
			var clips = new List<AnimationClip>();
			if (animation != null)
			{
				foreach (AnimationState state in animation)
				{
					clips.Add(state.clip);
				}
			}
			return clips.ToArray();
		}

		public static void SetAnimationClips(Animation animation, AnimationClip[] clips)
		{
			// The given clips are only added, and clips already on the component stay; Unity's
			// SetAnimationClips replaces the component's clip list.
			foreach (var clip in clips)
			{
				if (clip != null)
				{
					animation.AddClip(clip, clip.name);
				}
			}
		}

		public static AnimationEvent[] GetAnimationEvents(AnimationClip clip)
		{
			return clip.events;
		}
	}

	public class MonoScript : Object
	{
		public static MonoScript FromMonoBehaviour(MonoBehaviour behaviour)
		{
			// Each call makes a new object named after the class, not the script asset Unity
			// returns.
			return new MonoScript { name = behaviour.GetType().Name };
		}
	}

	public class MonoImporter
	{
		public static int GetExecutionOrder(MonoScript script)
		{
			// Unity returns the order set in the project; here every script reports 0.
			return 0;
		}
	}

	public enum SerializedPropertyType
	{
		Generic = -1,
		Integer = 0,
		Boolean = 1,
		Float = 2,
		String = 3,
		Color = 4,
		ObjectReference = 5,
		LayerMask = 6,
		Enum = 7,
		Vector2 = 8,
		Vector3 = 9,
		Vector4 = 10,
		Rect = 11,
		ArraySize = 12,
		Character = 13,
		AnimationCurve = 14,
		Bounds = 15,
		Gradient = 16,
		Quaternion = 17
	}

	// Without the editor's serializer an object shows no properties.
	public class SerializedObject
	{
		public SerializedObject(Object obj)
		{
		}

		public SerializedProperty GetIterator()
		{
			return new SerializedProperty(this, "");
		}

		public SerializedProperty FindProperty(string propertyPath)
		{
			return null;
		}

		public bool ApplyModifiedProperties()
		{
			return false;
		}
	}

	public class SerializedProperty
	{
		internal SerializedProperty(SerializedObject owner, string path)
		{
			serializedObject = owner;
			propertyPath = path;
		}

		public SerializedObject serializedObject { get; private set; }

		public string propertyPath { get; private set; }

		public string name
		{
			get { return propertyPath; }
		}

		public string type
		{
			get { return ""; }
		}

		public SerializedPropertyType propertyType
		{
			get { return SerializedPropertyType.Generic; }
		}

		public int depth
		{
			get { return 0; }
		}

		public bool isArray
		{
			get { return false; }
		}

		public bool hasChildren
		{
			get { return false; }
		}

		public int arraySize { get; set; }

		public int intValue { get; set; }

		public bool boolValue { get; set; }

		public float floatValue { get; set; }

		public string stringValue { get; set; }

		public int enumValueIndex { get; set; }

		public Color colorValue { get; set; }

		public Vector3 vector3Value { get; set; }

		public Object objectReferenceValue { get; set; }

		public int objectReferenceInstanceIDValue
		{
			get { return objectReferenceValue != null ? objectReferenceValue.GetInstanceID() : 0; }
		}

		public Vector2 vector2Value { get; set; }

		public Vector4 vector4Value { get; set; }

		public Quaternion quaternionValue { get; set; }

		public Rect rectValue { get; set; }

		public Bounds boundsValue { get; set; }

		public AnimationCurve animationCurveValue { get; set; }

		public void Dispose()
		{
		}

		public bool Next(bool enterChildren)
		{
			return false;
		}

		public SerializedProperty GetArrayElementAtIndex(int index)
		{
			return null;
		}
	}

	// Without the editor there is no asset hierarchy to walk.
	public class HierarchyProperty
	{
		public HierarchyProperty(HierarchyType hierarchyType)
		{
		}

		public string name
		{
			get { return ""; }
		}

		public int instanceID
		{
			get { return 0; }
		}

		public Object pptrValue
		{
			get { return null; }
		}

		public int depth
		{
			get { return 0; }
		}

		public bool isFolder
		{
			get { return false; }
		}

		public bool hasChildren
		{
			get { return false; }
		}

		public void SetSearchFilter(string searchString, int mode)
		{
		}

		public bool Find(int instanceID, int[] expanded)
		{
			return false;
		}

		public bool Next(int[] expanded)
		{
			return false;
		}
	}
}

namespace UnityEditor.Events
{
	using UnityEngine.Events;

	public sealed class UnityEventTools
	{
		public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
		{
			unityEvent.persistent.Add(call);
		}

		public static void RemovePersistentListener(UnityEventBase unityEvent, int index)
		{
			unityEvent.persistent.RemoveAt(index);
		}
	}
}

namespace UnityEditor.AnimatedValues
{
	// Nothing is animated without the editor: a new target is reached at once.
	public abstract class BaseAnimValue<T>
	{
		T current;
		double m_LerpPosition = 1.0;

		protected BaseAnimValue(T value)
		{
			current = value;
		}

		public bool isAnimating
		{
			get { return m_LerpPosition < 1.0; }
		}

		public T target
		{
			get { return current; }
			set { current = value; }
		}

		public T value
		{
			get { return current; }
			set { current = value; }
		}
	}

	public class AnimFloat : BaseAnimValue<float>
	{
		public AnimFloat(float value) : base(value)
		{
		}
	}

	public class AnimBool : BaseAnimValue<bool>
	{
		public AnimBool(bool value) : base(value)
		{
		}
	}

	public class AnimVector3 : BaseAnimValue<Vector3>
	{
		public AnimVector3(Vector3 value) : base(value)
		{
		}
	}
}
