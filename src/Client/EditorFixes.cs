using System;
using System.Linq;
using UnityEngine;
using Seltalia.Client;
using UnityEditor;

namespace Seltalia.Client {
    // use like  [ChoicesDrawerAttribute("EntityManager.GetItemTemplateList")] public string a;
	public class ChoicesDrawerAttribute : PropertyAttribute {
		public string ChoicesFunction;

		public ChoicesDrawerAttribute(string fn) {
			this.ChoicesFunction = fn;
		}
	}

	public class IndentAttribute : PropertyAttribute {
		public IndentAttribute() {
		}
	}

	public class UnindentAttribute : PropertyAttribute {
		public UnindentAttribute() {
		}
	}

    public class HeaderUnindentedAttribute : PropertyAttribute
    {
        public string header;

        public HeaderUnindentedAttribute(string header) {
            this.header = header;
        }
    }

	public class EnumCollectionAttribute : PropertyAttribute
	{
		public Type enumType;
		public EnumCollectionAttribute(Type enumType)
		{
			this.enumType = enumType;
		}
	}

    public class HideInInspectorIfAttribute : PropertyAttribute
    {
        // Value that field depends on
        public string Property;

        // Value that Property should have
        public string Value;

        public HideInInspectorIfAttribute(string otherProperty, string otherPropertyValue)
        {
            Property = otherProperty;
            Value = otherPropertyValue;
        }
    }

	// This is used to support inspecting selected networked objects with non-prefab gameobjects. This breaks iteration
	// between playstate and editmode, but enables this feature as long as you don't leave play mode without deselecting
	// everything!
	public class SelectionEntityIdHelper : ScriptableObject {
		private static SelectionEntityIdHelper instance;
		public static SelectionEntityIdHelper Instance {
			get {
				if (instance == null) {
					instance = ScriptableObject.CreateInstance<SelectionEntityIdHelper>();
					instance.SetHideFlags(GoodHideFlags.HideAndDontSave);
				}
				return instance;
			}
		}
		[SerializeField]
		public int EntityId;
			
		// call this to select some entity in an editor safe way, it will do the dance
		public static void Select(int entityId) {
			if (instance != null) {
				GameObject.DestroyImmediate(instance);
				instance = null;
			}
			// if we found a prefab/gameObject, just select that
			var target = FindGameObjectBehindEntityId(entityId);
			if (target != null) {
				UnityEditor.Selection.activeObject = target;
				return;
			} else {
				Instance.EntityId = entityId;
				UnityEditor.Selection.activeObject = Instance;
			}
		}
		// this methods guesses the prefab/gameobject of a given entity, this is used from GoodClientbehaviour to also loccate offline
		// stuff like Building monobehaviours easily, no matter if it's from online or offline objects...
		public static GameObject FindGameObjectBehindEntityId(int entityId) {
			// The live networked object is only looked up in play mode; in edit mode, or when the
			// client does not hold the id, the template's client prefab is used instead.
			if (Application.isPlaying && NOMClient.Instance.HasNetworkObject(entityId)) {
				return NOMClient.Instance.GetClientGameObject(entityId);
			} else {
				Template template = global::TemplateManager.FindTemplate(entityId);
				if (template != null && template.ClientPrefab != null) {
					return template.ClientPrefab;				
				}
			}
			// Null when neither a live object nor a template prefab is found.
			return null;
		}
	}
}
