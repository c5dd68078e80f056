namespace Seltalia.Client
{
	using UnityEditor;

	using System;
	using System.Linq;
	using System.Collections;
	using System.Collections.Generic;
	using System.Reflection;
	using System.CodeDom.Compiler;

	using UnityEngine;

	using Seltalia.Shared;
	using Seltalia.Server;

	/// <summary>
	/// Basic Template asset for an entity. The Template is
	/// created within the editor.
	/// </summary>
	public class Template : ScriptableObject, ILocaProviderGeneric, IHasPingableObject, INonInheritedTemplateCreator, ISerializationCallbackReceiver, IEntityAccess
	{
		public static event Action GlobalCacheInvalidated;

		public static Dictionary<int, List<int>> _editor_backReferences = new Dictionary<int, List<int>>();

		public static int GlobalCacheVersion = 1;

		#region Whole Template Database

		public static Dictionary<string, Template> All       = new Dictionary<string, Template>();
		public static Dictionary<GameObject, List<Template>> AllByClientObject = new Dictionary<GameObject, List<Template>>();

		#endregion

		#region Editor only Fields

		[SerializeField]
		Template includeTemplate;

		[SerializeField]
		Template parentTemplate;

		[SerializeField]
		public OwnerEn owner;

		[SerializeField]
		GameObject clientPrefab;

		[SerializeField]
		List<string> _removedComponents;

		[SerializeField]
		bool _isAbstract;

		[SerializeField]
		public int _sceneEntityId;

		#endregion

		#region Newtonsoft Serialized Fields

		[SerializeField]
		bool              isActive = true;       // only root templates are able to be inactive

		#endregion

		#region Unity Serialized References

		[SerializeField]
		List<Template>    childs         = new List<Template>();

		[SerializeField]
		List<string>      removedChilds  = new List<string>();

		[NonSerialized]
		List<TemplateComponentAccess> _components;

		#endregion

		#region Unity Serialized Datastore

		[SerializeField]
		string[] serializedBlock;

		[SerializeField]
		SerializedTemplateEntry[] serializedReferences;

		[SerializeField]
		public string evilIdentifier;

		[NonSerialized]
		bool isSerializationDirty;

		#endregion

		#region Editor only properties

		Seltalia.Shared.IServerAccess IEntityAccess.Server
		{
			get { return ServerAccess.Persisted; }
		}

		IEntityAccess IEntityAccess.Include
		{
			get { return Include; }
		}

		IEntityAccess IEntityAccess.Parent
		{
			get { return Parent; }
		}

		bool IEntityAccess.IsInherited
		{
			get
			{
				return false;
			}
		}

		public bool IsActive
		{
			get { return isActive; }
			set
			{
				LoggingBase<UnityEngine.Object>.Assert(value || Parent == null, "You may only set the root template inactive!");
				if (value != isActive)
				{
					// one of these two checks should be tripping due to the above assert. let client die if this doesn't work
					if (value || Parent == null)
					{
						isActive = value;
						SetTemplateDirty();
					}
				}
			}
		}

		#endregion

		public Template Parent
		{
			get
			{
				return parentTemplate;
			}
			set
			{
				parentTemplate = value;
				SetTemplateDirty();
			}
		}

		public Template ParentRoot
		{
			get
			{
				if (Parent != null)
					return Parent.ParentRoot;
				return this;
			}
		}

		public IEnumerable<string> RemovedChilds
		{
			get
			{
				return removedChilds;
			}
		}

		public bool IsOwnerInherited
		{
			get
			{
				return owner == OwnerEn.Invalid;
			}
		}

		public bool IsAbstract
		{
			get { return _isAbstract; }
			set
			{
				_isAbstract = value;
				UtilsClient.SetEvilDirty(this);

				// send repaint event to project browser to make asset labels update
				var pb = typeof(EditorWindow).Assembly.GetType("UnityEditor.ProjectBrowser");
				var spb = pb.GetField("s_LastInteractedProjectBrowser", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
				var window = (EditorWindow)spb.GetValue(null);
				if (window != null)
					window.Repaint();
			}
		}

		/// <summary>
		/// Unique template id used to identify a template across databases.
		/// </summary>
		public int EntityId
		{
			get { return _sceneEntityId; }
		}

		public bool IsSceneTemplate
		{
			get { return _sceneEntityId != 0; }
		}

		public Template NonSceneTemplate
		{
			get { return IsSceneTemplate ? Include : this; }
		}

		public UnityEngine.Object PingableObject
		{
			get
			{
				// always pick the root one
				if (Parent != null && !IsSceneTemplate)
					return Parent.PingableObject;

				// always pick the root one
				if (!IsSceneTemplate)
					return this;

				// prefer to pick the scene object
				if (ClientPrefab != null)
					return ClientPrefab;

				// otherwise pick the template
				return this;
			}
		}

		/// <summary>
		/// Tries to find the most specific template for a entity by a client prefab
		/// Uneeded Includes (i.e. one that is a components-less subset of others that are
		/// assigned to the same GameObject) will be ignored.
		/// </summary>
		/// <param name="go">the client side entity prefab to look for</param>
		/// <returns>the best template</returns>
		public static Template FindBestTemplate(GameObject go)
		{
			var specificFriendlyName = Find(go.name);
			if (specificFriendlyName != null && specificFriendlyName.ClientPrefab == go)
				return specificFriendlyName;

			if (AllByClientObject.TryGetValue(go, out List<Template> nonUniqueTemplates))
			{
				// prefer the "innermost" include one! shadowing works!
				foreach (var t in nonUniqueTemplates)
				{
					Template include = t.Include;
					while (include != null)
					{
						if (nonUniqueTemplates.Contains(include)) // skip ones that are included by others
							break;
						include = include.Include;
					}

					if (include == null) // didn't detect include
						return t;
				}

				return nonUniqueTemplates.FirstOrDefault();
			}
			return null;
		}

		public static Template FindFirstTemplate(GameObject go)
		{
			if (AllByClientObject.TryGetValue(go, out var nonUniqueTemplates))
				return nonUniqueTemplates.FirstOrDefault();
			return null;
		}

		public static Template Find(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			if (All.TryGetValue(name, out var t))
				return t;
			return null;
		}

		/// <summary>
		/// This iterates include chain. Includes will return first.
		/// </summary>
		/// <returns>The includes and self.</returns>
		public IEnumerable<Template> GetIncludesAndSelf()
		{
			if (Include != null)
			{
				foreach (Template parentClass in Include.GetIncludesAndSelf())
					yield return parentClass;
			}
			yield return this;
		}
		
		public Template Include
		{
			get
			{
				//(Symptom of generic serialization issue)
				//With the way we serialize, a simple save (ctrl+s) can result in losing non-inherited includes
				//(#428) This "fixing" was also causing permanent corruption of non-inherited includes
				//#1101 it's really bad when asset serialization drops includes
				FixReference(ref includeTemplate);

				if (Parent != null)
				{
					if (Parent.Include == null)
						return null;
					string child = name.Substring(name.LastIndexOf('.') + 1);
					if (Parent.RemovedChilds.Contains(child))
						return null;
					var t = GenericAccessExtensions.GetChild(Parent.Include, child);
					while (t != null && !(t is Template))
						t = t.Include;
					return (Template)t;
				}
				return includeTemplate;
			}
			set
			{
				if (Include == value)
					return;

				includeTemplate = value;
				SetTemplateDirty();
			}
		}

		public void RemoveChild(IEntityAccess t)
		{
			if (t == null)
				// I don't know what this is needed for, but can it be?
				childs.RemoveAll(p => p == null);
			else if (t is Template)
			{
				childs.Remove((Template)t);
				_DestroyRecursive((Template)t);
			}
			else
			{
				removedChilds.AddUnique(t.GetSubChildName());
			}
			SetTemplateDirty();
		}

		public static void _DestroyRecursive(Template t)
		{
			if (t.IsSceneTemplate)
				TemplateManager._EditorRemoveTemplate(t);
			else
			{
				foreach (Template child in t.childs)
					_DestroyRecursive(child);
				DestroyImmediate(t, true);
			}
		}

		T FixReference<T>(ref T t) where T : UnityEngine.Object
		{
			//this is doing a bit more than is instantly apparent. it also checks
			//that the object has actually been deserialized, (because assets may not have been loaded yet), and is meant to be called every time one of these variables is accessed
			//Without the ReferenceEquals call, this will be triggered if one of these is accessed during deserialization (assuming they've not yet been deserialized), unloading the asset and causing a fail/crash
			if (object.ReferenceEquals(null, t))
				return t;

			if (t)
				return t;
			t = EditorUtility.InstanceIDToObject(t.GetInstanceID()) as T;
			ClearCaches();
			return t;
		}

		public GameObject NonInheritedClientPrefab
		{
			get
			{
				return FixReference(ref clientPrefab);
			}
		}

		public bool HasClientPrefabOverwritten { get { return NonInheritedClientPrefab != null; } }

		public GameObject ClientPrefab
		{
			get
			{
				return FindClientPrefab();
			}
		}

		GameObject FindClientPrefab()
		{
			if (Parent != null)
			{
				var parentPrefab = Parent.ClientPrefab;
				if (parentPrefab == null)
					return null;
				var child = name.Substring(name.LastIndexOf('.') + 1);

				Transform parentTransform = parentPrefab.transform;
				// we need to also find fake childs (i.e. childs from includes)
				foreach (var t in parentTransform.CmpAll<Transform>(includeSelf: true))
					if (t.parent == parentTransform && t.name == child)
						return t.gameObject;

				return null;
			}
			else if (NonInheritedClientPrefab != null)
				return NonInheritedClientPrefab;
			// we have no prefab. does our include?
			if (Include == null)
				return null;
			return Include.ClientPrefab;
		}

		// used in the TemplateManager for editor tasks. not for use in the client
		public void _EditorSetClientPrefab(GameObject p)
		{
			LoggingBase<UnityEngine.Object>.Assert(this, Parent == null, "Cannot set the prefab for a child entity.");
			if(ClientPrefab) AllByClientObject.RemoveFromList(ClientPrefab, this);
			clientPrefab = p;
			if(p) AllByClientObject.AddToList(p, this);
			OnValidate(); // re-set name and instanceID
			SetTemplateDirty();
		}

		public bool IsClientPrefabInherited
		{
			get
			{
				if (Parent != null)
					return Parent.IsClientPrefabInherited;
				return NonInheritedClientPrefab == null;
			}
		}

		public bool IsClientPrefabMissing
		{
			get
			{
			// ReSharper disable once Unity.NoNullPropogation
				return clientPrefab == null && clientPrefab is object /* null check this, because clientPrefab can be dangling (lol C++), in which case it is inaccessible but not null */ && clientPrefab.GetInstanceID() != 0;
			}
		}

		public IList<string> RemovedComponentsList
		{
			get
			{
				return _removedComponents ?? (_removedComponents = new List<string>());
			}
		}

		static Template TryExtract(IPropertyAccess property)
		{
			if (property == null) return null;
			var type = property.Type;
			if (type == null) return null;
			if (type == typeof(EntityTemplate))
			{
				var value = property.Value; // since we're entering a lambda that won't have access to the _value, its faster to cache it locally
				return All.Values.FirstOrDefault(t => t.evilIdentifier == value);
			}
			return null;
		}

		public void OnBeforeSerialize()
		{
			if (!isSerializationDirty)
				return;

			isSerializationDirty = false;
			List<Template> references = new List<Template>();
			serializedBlock = Store(references).ToTopLevelString().Split('\n');
			serializedReferences = references.Select(t => new SerializedTemplateEntry { template = t, evilIdentifier = t.evilIdentifier }).ToArray();
		}

		public void OnAfterDeserialize()
		{
			// init fields
			this._components = new List<TemplateComponentAccess>();
			if (serializedBlock != null && serializedBlock.Length > 0)
			{
				Block b = Block.Parse(string.Join("\n", this.serializedBlock), true);
				Dictionary<string, Template> references = new Dictionary<string, Template>();
				if (serializedReferences != null)
				{
					foreach (SerializedTemplateEntry entry in serializedReferences)
						if (!string.IsNullOrEmpty(entry.evilIdentifier))
							references[entry.evilIdentifier] = entry.template;
				}
				Load(b, references);
			}
		}

		Block Store(List<Template> references)
		{
			Block baseBlock = Block.Empty;
			foreach (TemplateComponentAccess comp in _components)
				baseBlock = baseBlock.Add(comp.Store(references));
			return baseBlock;
		}

		void Load(Block block, Dictionary<string, Template> references)
		{
			if (!block.IsValid)
				return;

			this._components = new List<TemplateComponentAccess>();

			foreach (Block child in block.Children)
			{
				var id = child.Name;
				if (id == "Owner") // Skip "Owner" since owner gets serialized per entity
					continue;
				var tca = new TemplateComponentAccess(this, id);
				tca.Load(child, references);
				_components.Add(tca);
			}
		}

		[Serializable] public struct SerializedTemplateEntry
		{
			// IMPORTANT!!! this must have the same name as the one used in the editor internally
			public string evilIdentifier;
			public Template template;
		}

		public static void ClearCaches()
		{
			GlobalCacheVersion++;
			GlobalCacheInvalidated?.Invoke();
		}

		#region Register / Unregister Name
		void OnEnable()
		{
			ClearCaches();
			if (_components == null) OnAfterDeserialize();
			RegisterName();
		}

		void OnDisable()
		{
			ClearCaches();
			UnregisterName();
		}

		void OnDestroy()
		{
			ClearCaches();
		}

		void UnregisterName()
		{
			All.Remove(ToString());
			if (ClientPrefab)
				AllByClientObject.RemoveFromList(ClientPrefab, this);
		}

		public static void ReRegisterAllTemplates()
		{
			if (Application.isPlaying)
				return;
			Profiler.BeginSample("Template.ReRegisterAllTemplates");
			Template.All.Clear();
			AllByClientObject.Clear();
			foreach (Template t in Resources.FindObjectsOfTypeAll<Template>())
			{
				string oldEvilIdentifier = t.evilIdentifier;

				t.evilIdentifier = t.ToString();
				
				// Update the filename (if possible)
				if (t.Parent != null && t.evilIdentifier != null && !t.evilIdentifier.StartsWith(t.Parent.name + "."))
					t.FixName();

				// Inform the Editor scripts of the changes, since this isn't bound to the editor
				if (oldEvilIdentifier != t.evilIdentifier)
					UtilsClient.SetEvilDirty(t);

				Template.All[t.evilIdentifier] = t;

				var go = t.ClientPrefab;
				if (go != null)
					AllByClientObject.AddToList(go, t);
			}
			Profiler.EndSample();
		}

		void RegisterName()
		{
			//try to convert a legacy serialization
			string oldEvilIdentifier = evilIdentifier;

			//and set a new one
			evilIdentifier = this.ToString();

			if (oldEvilIdentifier != evilIdentifier)
				UtilsClient.SetEvilDirty(this);

			if (!string.IsNullOrEmpty(evilIdentifier))
			{
				if (Template.All.ContainsKey(ToString()) && Template.All[ToString()] /*can be null*/)
				{
					Template dup = Template.All[ToString()];
					if (dup == this)
						return;
					if (dup.ToString() != ToString())
					{
						// It's possible that we have a race condition with wrong GO name.
						// So fix by complete re-register!
						ReRegisterAllTemplates();
						return;
					}
					else if (dup != null && dup.GetInstanceID() == GetInstanceID())
					{
						// Apparently the instance id of a template changes when
						// files are swapped in the project. We can't do much about
						// it, but to update our list accordingly :(
						Template.All[ToString()] = this;
						if (dup.ClientPrefab != null)
							AllByClientObject.RemoveFromList(dup.ClientPrefab, dup);
						if (ClientPrefab != null)
							AllByClientObject.AddToList(ClientPrefab, this);

						return;
					}
					else if (System.IO.Path.GetFileName(AssetDatabase.GetAssetPath(this)) != this.name)
					{
						// The file name doesn't match the name of this template.
						// So it's likely, that we are just loading a template with
						// filename mismatching name. We don't want to serialize the
						// name the file name so, as we can't ensure a unique file name
						// in all cases and we don't want to break all refs because of a
						// name change.
						return;
					}

					LoggingBase<UnityEngine.Object>.Fail(this, "Duplicate Template name '" + ToString() + "'");
					LoggingBase<UnityEngine.Object>.Fail(dup, "Click Me for the other template '" + dup.ToString() + "'");
				}
				Template.All[evilIdentifier] = this;
			}
			if (ClientPrefab)
				AllByClientObject.AddToList(ClientPrefab, this);
		}

		[ContextMenu("Reregister")]
		public void OnValidate()
		{
			if (evilIdentifier != null && evilIdentifier != this.ToString())
			{
				Template.All.Remove(evilIdentifier);
				var prefab = ClientPrefab; // if this exists, it'll restore the broken file if a prefab was set in a broken file
				if (prefab != null)
					AllByClientObject.RemoveFromList(prefab, this);
				RegisterName();
			}
		}

		#endregion
		#region Generating Naming
		public static Template Parse(string s)
		{
			// Searching for existing templates
			return Find(s);
		}

		public override string ToString()
		{
			if (this == null) //set when a broken file has been loaded
				return evilIdentifier;
			if (this.IsSceneTemplate)
			{
				if (Parent != null)
					return name;
				var s = name;
				var prefab = ClientPrefab;
				if (prefab != null)
					s = prefab.name;
				return s + "-" + _sceneEntityId;
			}
			return name;
		}
		#endregion

		#region Generating Block Properties
		public Block GenerateBlock()
		{
			Block b = Block.Empty;

			// Name
			b = b.Named(ToString());

			// log::Abstract
			if (IsAbstract)
				b = b.Add("Abstract", "true");

			// Scene  inherited include for scene templates
			if (EntityId != 0)
				b = b.Add("SceneEntityId", EntityId.ToString());

			// Non-inherited Includes
			if (Include != null)
				b = b.Add("Include", Include.name);

			// Removed Components
			foreach (string cmpId in RemovedComponents)
				b = b.Add("RemovedComponent", cmpId);

			// Non-inherited childs
			foreach (IEntityAccess c in Childs)
			{
				if (c is Template)
					b = b.Add("Child", c.Name);
				else
					b = b.Add("Child", ((Template.InheritedChildTemplate)c).OriginalName);
			}

			// Scene Templates
			if (!isActive)
			{
				LoggingBase<UnityEngine.Object>.Assert(Parent == null, "You may only set the root template inactive: [{0}] {1}", EntityId, ToString());
				LoggingBase<UnityEngine.Object>.Assert(IsSceneTemplate, "Yoy may only set SceneTemplates to inactive: [{0}] {1}", EntityId, ToString());
				b = b.Add("IsActive", "false"); // keep simple
			}

			// Owner in root
			var owner = Owner;
			if (owner != OwnerEn.Invalid)
				b = b.Add("Owner", owner.ToString());

			// Components
			foreach (var cmp in NonInheritedComponents)
			{
				Block blockList = Block.Empty;
				foreach (var cmpProperty in cmp.NonInheritedChilds)
					blockList = blockList.Add(CreateChildPropertyBlock(cmpProperty, cmpProperty.NonInheritedChilds, new Stack<string>()));
				b = b.Add(cmp.Id, blockList);
			}

			// Only create the prefab block, if it's a scene template
			if (NonInheritedClientPrefab != null || (Parent != null && ClientPrefab != null))
			{
				var block = b.FindChild("PrefabReference");
				if (block.IsValid)
				{
					// need to delete it, because we want to move it to
					// the end of the list in the file
					b = b.Remove("PrefabReference");

					// we remove the "TemplateIndex" here,
					// because the client will set it from "PrefabReference"
					// we don't want to have the same information twice in the file
					block = block.Remove("TemplateIndex");
				}
				else
					block = Block.Empty.Named("PrefabReference");

				b = b.Add(block);
			}
			return b;
		}

		public static Block CreateChildPropertyBlock(IPropertyAccess p, IEnumerable<IPropertyAccess> childs, Stack<string> stackOverflowDetection)
		{
			var id = p.GetEditorPropertyId();
			if (stackOverflowDetection.Contains(id) || new System.Diagnostics.StackTrace().FrameCount > 50)
			{
				throw new StackOverflowException(string.Format("Stack overflow converting {0} to a block:\n{1}", p.GetEditorPropertyId(), string.Join("\n", stackOverflowDetection.ToArray())));
			}
			stackOverflowDetection.Push(id);
			var result = DoCreateChildPropertyBlock(p, childs, stackOverflowDetection);
			stackOverflowDetection.Pop();
			return result;
		}

		static Block DoCreateChildPropertyBlock(IPropertyAccess p, IEnumerable<IPropertyAccess> childs, Stack<string> stackOverflowDetection)
		{
			Block b = Block.Empty;

			// ListElement
			b = b.Named(p.Id);
			if (p.PropertyType == PropertyAccessType.ListElement)
				b = b.Named("Item");

			var dynType = p.DynamicType;
			Type type = p.Type;

			if(type == null)
			{
				//case where property is missing
				var block = Block.Simple(p.Value);
				return block.Named(b.Name);
			}

			var matchType = GenericReflection.Get(type);

			if (matchType.Type == GenericReflection.TypeEn.Primitive || (!childs.Any() && type == dynType))
			{
				if (matchType.Type == GenericReflection.TypeEn.List)
					return Block.Empty.Named(b.Name); // hahahaha, empty!
				else
				{
					var block = Block.Simple(p.Value);
					return block.Named(b.Name);
				}
			}

			// when need to include a class block
			if (dynType != type)
				b = b.Add("Class", dynType.GetStorage());

			var dynMatchType = GenericReflection.Get(dynType);

			if(dynMatchType.Type == GenericReflection.TypeEn.Primitive)
				b = b.Add("Value", p.Value);

			// Set childs
			foreach (IPropertyAccess propertyChild in childs)
			{
				if (propertyChild is Template.PropertyAccess)
					b = b.Add(CreateChildPropertyBlock(propertyChild, ((Template.PropertyAccess)propertyChild)._childs ?? EvilEnumerable.Empty<Template.PropertyAccess>().Cast<IPropertyAccess>(), stackOverflowDetection));
				else
					b = b.Add(CreateChildPropertyBlock(propertyChild, propertyChild.Childs, stackOverflowDetection));
			}

			return b;
		}

		#endregion

		#region Optimized Template Research Handling

		public static IEnumerable<string> GetPossibleResearchFromConstants()
		{
			var constants = TemplateManager._EditorAllReferences().Select(t =>t != null ? t.Cmp<Constants>():null);
			var cmp = constants.FirstOrDefault(c => c != null);
			var rcs = cmp?.Get("PossibleResearch")?.Childs;
			if (rcs == null)
				return EvilEnumerable.Empty<string>();
			return rcs.Select(c=>c?.Value);
		}

		#endregion

		#region Code Generation for untyped Access

		static string CreateTechLevelPath(IChildAccess pa)
		{
			if (pa == null)
				return string.Empty;
			string parentName = CreateTechLevelPath(pa.Parent);
			if (pa is PropertyAccess && ((PropertyAccess)pa)._internalPropertyType == PropertyAccessType.ListElement && pa.Parent != null)
				return parentName + "[" + Array.IndexOf(pa.Parent.Childs.Select(p => p.Id).ToArray(), pa.Id) + "]";
			return (!string.IsNullOrEmpty(parentName) ? parentName + "." : string.Empty) + pa.Id;
		}
		#endregion

		#region Adding / Getting / Removing Components
		public TemplateComponentAccess GetOrAddComponent<T>()
		{
			return GetOrAddComponent(typeof(T).GetNonRemote());
		}

		public TemplateComponentAccess GetOrAddComponent(Type type)
		{
			return GetOrAddComponent(type.Name);
		}

		public TemplateComponentAccess GetOrAddComponent(string componentName)
		{
			if (_removedComponents != null) if (_removedComponents.Remove(componentName)) ClearCaches();

			foreach (TemplateComponentAccess tca in _components)
				if (tca.Id == componentName)
					return tca;

			foreach (TemplateComponentAccess cmp in (IEnumerable<IComponentAccess>)componentsCache?.Cache ?? EvilEnumerable.Empty<IComponentAccess>())
			{
				if (cmp.Id == componentName)
				{
					// Create a local copy
					if (cmp.IsInherited)
					{
						_components.Add(cmp);
						cmp.MakeNonInherited();
						SetTemplateDirty();
					}
					return cmp;
				}
			}

			var ret = new TemplateComponentAccess(this, componentName);
			_components.Add(ret);

			SetTemplateDirty();
			ClearCaches();

			return ret;
		}

		public bool RemoveComponent(string id, bool addToRemovedIfNeeded = true)
		{
			for (int i = 0; i < _components.Count; i++)
			{
				if (_components[i].Id == id)
				{
					_components.RemoveAt(i);
					SetTemplateDirty();
					ClearCaches();
					// If it's inherited, we can't copy the "Inherited" property
					if (addToRemovedIfNeeded && Components.Any(c => c.Id == id))
						RemoveComponent(id);

					return true;
				}
			}
			if (!addToRemovedIfNeeded)
				return false;
			if (!RemovedComponentsList.Contains(id))
			{
				RemovedComponentsList.Add(id);
				SetTemplateDirty();
				ClearCaches();
				return true;
			}
			return false;
		}
		#endregion

		#region Adding / Getting / Removing Properties

		public PropertyAccess GetOrAddProperty(IPropertyAccess property)
		{
			return GetOrAddProperty(property, property.GetCustomAttributeIncludingListParent<NoCompletePropertyInherit>() == null);
		}

		public PropertyAccess GetOrAddProperty(IPropertyAccess property, bool includeChilds)
		{
			if (property == null) return null;
			if (property.Parent == null) return null;
			if (property.Parent is IPropertyAccess)
			{
				PropertyAccess parent = GetOrAddProperty((IPropertyAccess)property.Parent);
				return GetOrAddProperty(parent, property);
			}

			IComponentAccess cmp = property.GetComponent();
			// when subproperty, don't copy all properties
			TemplateComponentAccess targetCmp = GetOrAddComponent(cmp.Id);
			if (includeChilds)
				return GetOrAddPropertyAndChilds(targetCmp, property);
			else
				return GetOrAddProperty(targetCmp, property);
		}

		PropertyAccess GetOrAddPropertyAndChilds(TemplateComponentAccess parent, IPropertyAccess property)
		{
			PropertyAccess target = GetOrAddProperty(parent, property);
			foreach (IPropertyAccess c in property.Childs)
				GetOrAddPropertyAndChilds(target, c);
			return target;
		}

		PropertyAccess GetOrAddPropertyAndChilds(ChildAccess parent, IPropertyAccess property)
		{
			PropertyAccess target = GetOrAddProperty(parent, property);
			foreach (IPropertyAccess c in property.Childs)
				GetOrAddPropertyAndChilds(target, c);
			return target;
		}

		/// <summary>
		/// Sets this template as dirty. It is save to be invoked during OnAfterDeserialize.
		/// </summary>
		public void SetTemplateDirty()
		{
			// Mark this asset as dirty
			#if UNITY_EDITOR
			EditorUtility.SetDirty(this);
			#endif
			isSerializationDirty = true;
			ClearCaches();
		}

		PropertyAccess GetOrAddProperty(TemplateComponentAccess parent, IPropertyAccess property)
		{
			if (parent._childs != null)
				foreach (PropertyAccess ch in parent._childs)
					if (ch.Id == property.Id)
						return ch;

			// --- create ---
			var ret = new PropertyAccess(parent, property.Id, property.PropertyType, property.Value, property.DynamicType);
			if (parent._childs == null)
				parent._childs = new List<PropertyAccess>();
			parent._childs.Add(ret);

			SetTemplateDirty();
			return ret;
		}

		PropertyAccess GetOrAddProperty(ChildAccess parent, IPropertyAccess property)
		{
			if (parent._childs != null)
				foreach (PropertyAccess ch in parent._childs)
					if (ch.Id == property.Id)
						return ch;

			// --- create ---
			var ret = new PropertyAccess(parent, property.Id, property.PropertyType, property.Value, property.DynamicType);
			if (parent._childs == null)
				parent._childs = new List<PropertyAccess>();
			parent._childs.Add(ret);

			SetTemplateDirty();
			return ret;
		}

		#endregion // Property Access


		#region Editor only functions

		/// <summary>
		/// Creates a new terminal template.
		/// </summary>
		public static Template CreateDynamicSceneTemplate(int entityId)
		{
			string baseName = "DynamicTemplate";
			var name = baseName;
			int i = 1;
			while (Find(name) != null)
			{
				i++;
				name = baseName + i; // append numbers until name is unique
			}
			Template t = CreateInstance<Template>();
			t.name = name;
			t._sceneEntityId = entityId;
			t.OnValidate();

			return t;
		}

		/// <summary>
		/// Creates a new scene template for this include.
		/// </summary>
		/// <returns>The sceneprefab.</returns>
		public Template CreateSceneTemplate(int entityId)
		{
			var t = CreateInstance<Template>();

			t.name = t.ClientPrefab ? t.ClientPrefab.name : name;
			t._sceneEntityId = entityId;
			All[t.ToString()] = t;
			t.Include = this;
			t.OnValidate();
			return t;
		}

		/// <summary>
		/// Creates a new scene template.
		/// </summary>
		public Template CreateSceneTemplateAsChild(int entityId, string name)
		{
			var t = CreateInstance<Template>();

			t.name = name;
			t._sceneEntityId = entityId;
			t.parentTemplate = this;
			All[t.ToString()] = t;
			t.OnValidate();
			return t;
		}

		/// <summary>
		/// Changes the include of a scene template to another template keeping all component information.
		/// </summary>
		/// <param name="t">Template that also has a client prefab.</param>
		public void ChangeSceneTemplate(Template t)
		{
			if (!IsSceneTemplate || t.IsSceneTemplate)
				return;
			UnregisterName();
			Include = t;
			name = t.name;
			RegisterName();
		}

		public void _EditorSwapServerId(Template other)
		{
			UnregisterName();
			other.UnregisterName();

			var target = _sceneEntityId;
			_sceneEntityId = other._sceneEntityId;
			other._sceneEntityId = target;

			OnValidate();
			other.OnValidate();
			SetTemplateDirty();
			other.SetTemplateDirty();
		}
		#endregion

		#region Localization

		public string GetLoca(string param)
		{
			var go = ClientPrefab;
			if (go == null)
				return null;

			foreach (var component in go.GetComponents<Component>())
			{
				var locaComponent = component as ILocaProviderTemplateGeneric;
				if (locaComponent == null)
					continue;
				var loca = locaComponent.GetLoca(this, param);
				if (loca != null)
					return loca;
			}
			return null;
		}
		#endregion

		#region IEntityAccess
		public string Name
		{
			get
			{
				return ToString();
			}
			set
			{
				if (IsSceneTemplate)
					return;

				name = value;
				FixName();
				CheckRename();
				SetTemplateDirty();
			}
		}

		TemplateCache<List<IComponentAccess>> componentsCache;

		public IEnumerable<IComponentAccess> Components
		{
			get
			{
				if (componentsCache == null)
					componentsCache = new TemplateCache<List<IComponentAccess>>(CreateComponentsCache);
				return componentsCache.Cache;
			}
		}

		List<IComponentAccess> CreateComponentsCache()
		{
			List<IComponentAccess> ret = new List<IComponentAccess>();
			if (Include != null)
			{
				foreach (IComponentAccess cmp in Include.Components)
				{
					if (RemovedComponents.Contains(cmp.Id))
						continue;
					if(HasComponentWithSameName(cmp))
						continue; // don't copy, because we want to copy the override (coming from a different editor window for example)
					ret.Add(new TemplateComponentAccess(this, cmp.Id, isInherited: true));
				}
			}
			ret.AddRange(NonInheritedComponents);
			return ret;
		}

		public IEnumerable<IComponentAccess> NonInheritedComponents
		{
			get
			{
				return _components.Cast<IComponentAccess>();
			}
		}

		public IEnumerable<string> RemovedComponents
		{
			get { return RemovedComponentsList; }
		}

		public OwnerEn Owner
		{
			get {
				if (Parent != null)
					return Parent.Owner;
				if (owner != OwnerEn.Invalid)
					return owner;
				return Include != null ? Include.Owner : OwnerEn.Invalid;
			}
			set
			{
				if (Parent != null)
					return;
				owner = value;
				if (ClientPrefab != null)
				{
					UnitColoring coloring = ClientPrefab.GetComponent<UnitColoring>();
					if (coloring != null)
						coloring.AutoAssignOwner();
				}
				SetTemplateDirty();
			}
		}

		public void AddComponent(Type componentType)
		{
			GetOrAddComponent(componentType);
		}

		public IEntityAccess AddChild(string name)
		{
			var my = Name;
			if (!name.StartsWith(my + "."))
				name = my + '.' + name.Substring(name.LastIndexOf('.') + 1);
			var uniqueName = name;
			int i = 2;
			while (childs.Any(c => c.name == name))
				name = uniqueName + ' ' + (i++);
			Template template;
			if(IsSceneTemplate)
			{
				template = TemplateManager.AddTemplateAsChild(this, name);
			}
			else
			{
				template = CreateInstance<Template>();
				template.name = name; // need to fix up childs ParentRooot false early, otherwise GameObjectContainers will put into Top-Level!

				template.SetHideFlags(GoodHideFlags.HideInHierarchy | GoodHideFlags.HideInInspector);
			}
			template.parentTemplate = this;
			
			childs.Add(template);
			template.OnValidate();
			removedChilds.Remove(template.GetSubChildName());
			if (!IsSceneTemplate)
			{
				IEntityAccess root = template;
				while (root.Parent != null)
					root = root.Parent;
				
				if (EditorUtility.IsPersistent((Template)root))
					AssetDatabase.AddObjectToAsset(template, (Template)root);
			}
			
			SetTemplateDirty();
			return template;
		}

		bool HasComponentWithSameName(IComponentAccess component)
		{
			foreach (var cmp in NonInheritedComponents)
			{
				if (cmp.Id == component.Id)
					return true;
			}
			return false;
		}

		void FixName()
		{
			if (Parent != null)
			{
				string newName = Parent + "." + name.Substring(name.LastIndexOf('.') + 1);
				if (newName != name)
				{
					name = newName;
					OnValidate();
				}
			}
			foreach (var c in childs)
				c.FixName();
		}

		public IEnumerable<IEntityAccess> NonInheritedChilds
		{
			get
			{
				return childs.Cast<IEntityAccess>();
			}
		}

		TemplateCache<IEnumerable<IEntityAccess>> childsCache;

		public IEnumerable<IEntityAccess> Childs
		{
			get
			{
				if (childsCache == null)
					childsCache = new TemplateCache<IEnumerable<IEntityAccess>>(CreateChildsCache);
				return childsCache.Cache;
			}
		}

		IEnumerable<IEntityAccess> CreateChildsCache()
		{
			Template include = Include;
			if (include == null)
				return NonInheritedChilds;

			List<IEntityAccess> result = new List<IEntityAccess>();
			
			// Own childs
			foreach (IEntityAccess child in include.Childs)
			{
				var cn = child.GetSubChildName();
				if (RemovedChilds.Contains(cn))
					continue;
				var find = childs.FirstOrDefault(ch => ch.GetSubChildName() == cn);
				if (find != null)
					result.Add(find);
				else
					result.Add(new InheritedChildTemplate(this, child));
			}
			// Non-Inherited childs only responsible for order, currently
			foreach (Template c in childs)
			{
				string cn = c.GetSubChildName();
				if (!result.Any(ch => ch.Name.Substring(ch.Name.LastIndexOf('.') + 1) == cn))
					result.Add(c);
			}

			List<IEntityAccess> fixedOrder = new List<IEntityAccess>();
			for (int i = 0; i < result.Count; i++)
			{
				IComponentAccess order = result[i].Cmp<ChildEntityOrder>();
				var find = order?.GetValue<string>("BeforeChild");
				if (find == null)
					fixedOrder.Add(result[i]);
				else
				{
					int findId = -1;
					for (int j = 0; j < fixedOrder.Count; j++)
					{
						if (fixedOrder[j].GetSubChildName() == find)
						{
							findId = j;
							break;
						}
					}
					if (findId != -1)
						fixedOrder.Insert(findId, result[i]); // insert before
					else
						fixedOrder.Add(result[i]);
				}
			}
			return fixedOrder;
		}

		public void RemoveFromParent()
		{
			if (Parent == null)
			{
				LoggingBase<UnityEngine.Object>.Fail(this, "Can't remove from parent without a parent: {0}", this);
				return;
			}
			Parent.RemoveChild(this);
		}

		public void UnremoveComponent(string id)
		{
			RemovedComponentsList.Remove(id);
			SetTemplateDirty();
		}

		public void UnremoveChild(string id)
		{
			removedChilds.Remove(id);
			SetTemplateDirty();
		}

		public Template GetOrCreateRealTemplate()
		{
			return this;
		}

		public void ToggleRemovedChild(string childId)
		{
			if (!removedChilds.Remove(childId))
				removedChilds.Add(childId);
			SetTemplateDirty();
		}

		public UnityEngine.GameObject RetrieveOrCreateClientObject(int entityID)
		{
			var prefab = ClientPrefab;
			if (IsSceneTemplate)
				return prefab;
			for (var p = Parent; p != null; p = p.Parent)
			{
				if(p.IsSceneTemplate)
				{
					LoggingBase<UnityEngine.Object>.Assert(!EditorUtility.IsPersistent(p), "ClientPrefabs of child entities of scene template should always be scene objects.");
					// The client object isn't set yet
					return prefab;
				}
			}
			var obj = prefab.CreatePrefabIfPossible();
			obj.PutIntoContainer(GameObjectContainers.RuntimeObjects);
			obj.name = $"{obj.name} ({entityID})";
			return obj;
		}
		public void MoveChild(IEntityAccess child, int delta)
		{
			Template template = child as Template;
			if (template == null)
				return;
			var fullChilds = Childs;
			List<IEntityAccess> nonSpecialChilds = fullChilds.ToList();
			int index = nonSpecialChilds.IndexOf(template);
			if (index == -1) // can't find child
				return;
			int secondIndex = index + delta;
			if (secondIndex < 0 || secondIndex >= nonSpecialChilds.Count) // can't step so much
				return;
			if (nonSpecialChilds[index] is Template && nonSpecialChilds[secondIndex] is Template)
			{
				int c1 = childs.IndexOf(nonSpecialChilds[index] as Template);
				int c2 = childs.IndexOf(nonSpecialChilds[secondIndex] as Template);
				var temp = childs[c1];
				childs[c1] = childs[c2];
				childs[c2] = temp;
				SetTemplateDirty();
			}
			else
				template.GetOrAddComponent<ChildEntityOrder>().SetValue("BeforeChild", nonSpecialChilds[secondIndex].GetSubChildName());
		}
		public bool IsA(Template sameOrInclude)
		{
			for (Template p = this; p != null; p = p.Include)
			{
				if (p == sameOrInclude)
					return true;
			}
			return false;
		}

		[MenuItem("Dungeons/Debug/Check Renamed Templates")]
		public static void CheckRenamedTemplates()
		{
			foreach (Template t in Resources.FindObjectsOfTypeAll<Template>())
			{
				t.CheckRename();
			}
		}
		void CheckRename()
		{
			if (IsSceneTemplate) //scene templates can have their names changed whenever they like, they're not saved assets
			{
				return;
			}

			if (Parent != null && this.evilIdentifier != null && !this.evilIdentifier.StartsWith(Parent.name + "."))
			{
				FixName();
			}

			if (this.ToString() != this.evilIdentifier)
			{
				//If the file has already been updated, the evilIdentifier will be pointing to something that no longer exists - 
				if (Find(this.evilIdentifier) == this)
				{
					//the renamed file was detected first; remove it from the templates lookup as it no longer exists, and can never be found in that spot
					Template.All.Remove(evilIdentifier);
				}
				var prefab = ClientPrefab; // if this exists, it'll restore the broken file if a prefab was set in a broken file
				if (prefab != null)
					AllByClientObject.RemoveFromList(prefab, this);
				RegisterName();
			}
		}
		#endregion

		#region Meta access types
		public class InheritedPropertyAccess : LayeredPropertyAccess, IHasPingableObject
		{
			public InheritedPropertyAccess(UnityEngine.Object pingableObject, MemberInfo info, IChildAccess parent) :
				this(new GenericReflectionPropertyAccess(parent, null, info, EvilSettings.ShowDebugInspector), parent, pingableObject)
			{
				((GenericReflectionPropertyAccess)this.Target).getParentInstance = GetParentDefaultInstance;
			}

			public InheritedPropertyAccess(IPropertyAccess property, IChildAccess parent, UnityEngine.Object pingableObject) : base(property)
			{
				this.PingableObject = pingableObject;
				valueSet = (value) =>
				{
					CreateTemplate().GetOrAddProperty(this).Value = value;
				};
				addChild = () =>
				{
					return CreateTemplate().GetOrAddProperty(this).AddChild();
				};
				remove = () =>
				{
					return CreateTemplate().GetOrAddProperty(this).Remove();
				};
				revert = () =>
				{
				};
				isInherited = () =>
				{
					return true;
				};
				childs = () =>
				{
					return Target.Childs.Select(t => new InheritedPropertyAccess(t, this, PingableObject));
				};
				get = (id) =>
				{
					var child = Target.Get(id);
					if (child == null)
						return null;
					return new InheritedPropertyAccess(child, this, PingableObject);
				};
				moveChildIndex = (fromIndex, toIndex) =>
				{
					CreateTemplate().GetOrAddProperty(this).MoveChildIndex(fromIndex, toIndex);
				};
				this.parent = () =>
				{
					return parent;
				};
				dynamicTypeSet = (obj) =>
				{
					CreateTemplate().GetOrAddProperty(this, false).DynamicType = obj;
				};
			}

			public UnityEngine.Object PingableObject { get; set; }

			public Template CreateTemplate()
			{
				return ((INonInheritedTemplateCreator)parent().GetComponent().Entity).GetOrCreateRealTemplate();
			}

			object GetParentDefaultInstance()
			{
				if (Parent == null)
					return null;
				var type = Parent.DynamicType;
				if (type == null)
					return null;
				return type.GetDefaultInstance();
			}

			public override string ToString()
			{
				return "inherited: " + this.GetEditorPropertyId();
			}
		}

		public abstract class ChildAccess : IChildAccess, IHasPingableObject
		{
			#region Serialized fields
			[UnityEngine.SerializeField]
			public string _id;     // id for this link e.g. health

			[UnityEngine.SerializeField]
			public List<PropertyAccess>   _childs;       // list of children (non-inheriting)
			#endregion Serialized fields


			#region set in constructor
			[NonSerialized] public IChildAccess _parent; // local parent
			#endregion set in constructor

			public abstract Template Template
			{
				get;
			}

			[NonSerialized]
			Attribute[] attributesCache;

			public ChildAccess(string id, IChildAccess parent)
			{
				this._id = id;
				this._parent = parent;
			}

			public abstract IEnumerable<IPropertyAccess> Childs
			{
				get;
			}

			public string Id { get { return _id; } }

			public IChildAccess Parent { get { return _parent; } }

			public UnityEngine.Object PingableObject
			{
				get
				{
					return this.Template;
				}
			}

			public bool IsInherited
			{
				get
				{
					return false;
				}
			}

			public IEnumerable<IPropertyAccess> NonInheritedChilds { get { return _childs != null ? _childs.Cast<IPropertyAccess>() : EvilEnumerable.Empty<IPropertyAccess>(); } }

			public IEnumerable<Attribute> Attributes
			{
				get
				{
					if (attributesCache == null)
						attributesCache = GetAttributes() ?? new Attribute[0];
					return attributesCache;
				}
			}

			public abstract Attribute[] GetAttributes();

			public abstract Type Type
			{
				get;
			}

			public abstract Type DynamicType
			{
				get;
				set;
			}

			public abstract bool Remove();

			public abstract void Revert();

			public override string ToString()
			{
				return Id;
			}

			protected IEnumerable<IPropertyAccess> GetChildsByMembers(Type type)
			{
				List<IPropertyAccess> ret = new List<IPropertyAccess>();
				IChildAccess[] originals = null;

				foreach (MemberInfo f in GetEditorPersistableMembers(type))
				{
					var pId = f.GetPropertyName();
					var c = _childs == null ? null : _childs.FirstOrDefault(c2 => c2.Id == pId);
					if (c != null)
					{
						ret.Add(c);
						continue;
					}

					bool found = false;
					if (originals == null)
						originals = this.GetOriginalsLatestFirst().ToArray();
					foreach (IChildAccess o in originals)
					{
						IPropertyAccess child = o.Get(pId);
						if (child != null)
						{
							ret.Add(new Template.InheritedPropertyAccess(child, this, this.PingableObject));
							found = true;
							break;
						}
					}
					if (!found)
						ret.Add(new Template.InheritedPropertyAccess(this.PingableObject, f, this));
				}

				if (_childs != null)
					foreach (PropertyAccess c in _childs)
						if (!ret.Any(ch => ch.Id == c.Id))
							ret.Add(c);
				return ret;
			}

			public IPropertyAccess Get(string id)
			{
				if (_childs != null)
				{
					var existing = _childs.FirstOrDefault(ch => ch._id == id);
					if (existing != null)
						return existing;
				}

				if (Type == null)
					return null;

				// isn't contained, check for includes and then return "self"
				foreach (IChildAccess tca in this.GetOriginalsLatestFirst())
				{
					IPropertyAccess prop = tca.Get(id);
					if (prop != null)
						return new InheritedPropertyAccess(prop, this, this.Template);
				}

				MemberInfo m = GetEditorPersistableMembers(DynamicType).FirstOrDefault(m2 => m2.GetPropertyName() == id);
				if (m == null)
					return null;

				return new InheritedPropertyAccess(this.Template, m, this);
			}

			IEnumerable<MemberInfo> GetEditorPersistableMembers(Type type)
			{
				var result = ComponentUtils.GetPersistableMembers(type);
				// HACK as keyvaluepairs aren't persistent, but we'd need them here
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
					result = type.GetAllFields();
				return result;
			}
		}

		[Serializable]
		public class PropertyAccess : ChildAccess, IPropertyAccess
		{
			TemplateCache<IPropertyAccess[]> childCache;

			public override Template Template
			{
				get { return ((INonInheritedTemplateCreator)this.GetComponent().Entity).GetOrCreateRealTemplate(); }
			}

			#region Editor Only Serialized

			PropertyAccess() : base(null, null) { }

			#endregion Editor Only Serialized

			#region Serialized
			//Needed for serialization with BERO
			//should be [SerializationConstructor], but that doesn't seem to work with unity
			public PropertyAccess(IChildAccess parent, string id, PropertyAccessType internalPropertyType, string value, Type dynamicType) : base(id, parent)
			{
				this._internalPropertyType = internalPropertyType;
				this._SetValueNoDirty(value);
				this.DynamicType = dynamicType;
			}

			#endregion Serialized

			#region Fields

			#region Serialized

			[UnityEngine.SerializeField]
			public  string				dynamicType;

			[UnityEngine.SerializeField]
			public Template _template;

			[UnityEngine.SerializeField]
			string				_value;   // String representation of the value of this property
			[UnityEngine.SerializeField]
			internal PropertyAccessType				_internalPropertyType;

			#endregion Serialized
			[NonSerialized] public MemberInfo			_member;   // cashed info about the member reflected

			#endregion

			/// <summary>
			/// Generates a property access without parent from a simple block description
			/// </summary>
			/// <param name="parent"></param>
			/// <param name="b">.</param>
			internal PropertyAccess(IChildAccess parent, Block block, Dictionary<string, Template> references): base(block.Name, parent)
			{
				_childs = new List<PropertyAccess>();
				//simple case (or missing component)
				if(block.IsSimple || block.IsNull || !block.IsValid)
				{
					_value = block.Value;
					if (_value == null)
						this._template = null;
					else if (this.Type == typeof(EntityTemplate))
					{
						references.TryGetValue(_value, out this._template);
					}
					FixBackReference(true, false);
					return;
				}


				//normal case
				_internalPropertyType = Factory<PropertyAccessType>.Instance.DeserializeBlock(block.FindChild("InternalPropertyType"), PropertyAccessType.Simple, null);
				dynamicType = block.FindChild("DynamicType").Value;
				_value = block.FindChild("Value").Value;

				if (_value == null)
					this._template = null;
				else if (this.Type == typeof(EntityTemplate))
				{
					references.TryGetValue(_value, out this._template);
				}
				FixBackReference(true, false);

				Block childsBlock = block.FindChild("Childs");
				foreach (Block child in childsBlock.Children)
				{
					_childs.Add(new PropertyAccess(this, child, references));
				}
			}

			TemplateCache<IPropertyAccess[]> CachedSelf
			{
				get
				{
					TemplateCache<IPropertyAccess[]> ret = this.childCache;
					if (ret == null)
						this.childCache = ret = new TemplateCache<IPropertyAccess[]>(CreateChildCache);
					return ret;
				}
			}

			public override IEnumerable<IPropertyAccess> Childs
			{
				get
				{
					return CachedSelf.Cache;
				}
			}

			public override Type DynamicType
			{
				get
				{
					var type = Type;
					if (type == null)
						return null;
					if (string.IsNullOrEmpty(dynamicType))
						return type;
					Type dynType = TypeUtils.Get(dynamicType);
					if(dynType == null)
						return type;
					if (!type.IsAssignableFrom(dynType))
						return type;
					return dynType;
				}
				set
				{
					dynamicType = value == null || value == Type || Type == typeof(Type) ? null : value.GetStorage();
					Template.SetTemplateDirty();
				}
			}

			public string Value
			{
				get
				{
					if (_template)
						return _template.ToString();
					return _value;
				}
				set
				{
					_SetValueNoDirty(value);
					Template.SetTemplateDirty();
				}
			}

			public void _SetValueNoDirty(string value)
			{
				FixBackReference(false);
				_value = value;
				_template = null;
				_template = Template.TryExtract(this);
				if (_template)
				{
					// change value to use the new identifier
					if (!string.IsNullOrEmpty(_template.evilIdentifier))
						_value = _template.evilIdentifier;
				}

				if(Template.IsSceneTemplate && value != null)
				{
					if (Id == "Location" && Parent is TemplateComponentAccess && ((TemplateComponentAccess) Parent).Id == "Location" && Template.ClientPrefab != null)
					{
						Transform t = Template.ClientPrefab.transform;
						PosHead head = (PosHead)SimpleSerializer.FromString<PosHead>(value);
						t.position = Picking.GetGroundPosition(new Vector3(head.Position.X, 0, head.Position.Z));
						t.rotation = Quaternion.Euler(0, head.Heading.Angle, 0);
					}
				}
				FixBackReference(true);
			}

			public void FixBackReference(bool add, bool recursive = false)
			{
				if (!Template.IsSceneTemplate)
					return;

				if (recursive && _childs != null)
					foreach (PropertyAccess p in _childs)
						p.FixBackReference(add, recursive);

				if (_value == null || !_value.StartsWith("~"))
					return;
				var targetIdStr = _value.Substring(1);
				int idx = targetIdStr.IndexOf('~');
				if (idx == -1)
					return;
				targetIdStr = targetIdStr.Substring(0, idx);
				int targetId;
				if (!int.TryParse(targetIdStr, out targetId))
					return;

				if (add)
					Template._editor_backReferences.AddToList(targetId, Template._sceneEntityId);
				else
					Template._editor_backReferences.RemoveFromList(targetId, Template._sceneEntityId);
			}

			public PropertyAccessType PropertyType
			{
				get { return _internalPropertyType; }
			}

			IPropertyAccess[] CreateChildCache()
			{
				var type = Type;
				if (type == null) return _childs != null ? _childs.Cast<IPropertyAccess>().ToArray() : EvilEnumerable.Empty<IPropertyAccess>().ToArray();
				var dynMatchType = GenericReflection.Get(DynamicType);
				if (dynMatchType.Type == GenericReflection.TypeEn.Primitive)
					return EvilEnumerable.Empty<IPropertyAccess>().ToArray();
				else if (dynMatchType.Type == GenericReflection.TypeEn.List)
					return _childs != null ? _childs.Cast<IPropertyAccess>().ToArray() : EvilEnumerable.Empty<IPropertyAccess>().ToArray();
				return GetChildsByMembers(DynamicType).ToArray();
			}

			public override Type Type
			{
				get
				{
					switch (_internalPropertyType)
					{
					case PropertyAccessType.Simple: return member?.GetMemberType();
					case PropertyAccessType.ListElement: return Parent != null ? Parent.Type.GetListType() : null;
					default: return null;
					}
				}
			}

			MemberInfo member {
				get { // reflect member field
					if (_member != null)
						return _member;

					// calculate dynamic type
					Type dynType = null;

					switch (_internalPropertyType)
					{
					case PropertyAccessType.Simple:
						dynType = Parent != null ? Parent.DynamicType : null;
						break;
					case PropertyAccessType.ListElement:
						if (Parent == null)
							return null; // parent lost :/

						// HACK this could be shorter
						if (Parent is PropertyAccess)
							return (_member = ((PropertyAccess)Parent).member);

						if (Parent.Parent == null)
							return null; // parent.parent is null :/
						dynType = Parent.Parent.Type.GetListType();
						break;
					}

					if (dynType == null)
						return null; // not reachable x(

					if (dynType.IsGenericType && dynType.GetGenericTypeDefinition() == typeof(KeyValuePair<,>))
					{
						if (Id == "Key")
							return dynType.GetProperty("Key");
						if (Id == "Value")
							return dynType.GetProperty("Value");
						return null;
					}

					// reflect member
					_member = dynType == null ? null : dynType.GetFieldOrProperty(Id, true);

					if (!_member.IsPersistable())
						// We only want to utilize properties that can be persisted
						_member = null;

					return _member;
				}
			}

			public override Attribute[] GetAttributes()
			{
				var source = member;
				var result = source == null ? EvilEnumerable.Empty<Attribute>() : source.GetCustomAttributes<Attribute>();
				if (Type == null)
					return result.ToArray();
				return result.Concat(Type.GetCustomAttributes()).ToArray();
			}

			public IPropertyAccess AddChild()
			{
				string id = "Item" + (_childs != null ? _childs.Count : 0);

				PropertyAccess p = new PropertyAccess(this, id, PropertyAccessType.ListElement, null, null);

				if (_childs == null)
					_childs = new List<PropertyAccess>();

				_childs.Add(p);

				if (p.Type != null)
				{
					string defaultValue = SimpleSerializer.ToString<object>(p.Type.GetDefaultValue());
					if (null != defaultValue)
						p.Value = defaultValue;
				}

				FixListOrdering();

				Template.SetTemplateDirty();

				return p;
			}

			public void MoveChildIndex(int fromIndex, int toIndex)
			{
				if (_childs == null || fromIndex < 0 || fromIndex >= _childs.Count || toIndex < 0 || toIndex > _childs.Count)
					return;
				if (toIndex > fromIndex)
					toIndex--;
				var child = _childs[fromIndex];
				_childs.RemoveAt(fromIndex);
				_childs.Insert(toIndex, child);
				FixListOrdering();
				Template.SetTemplateDirty();
			}

			public override bool Remove()
			{
				// Remove back reference
				FixBackReference(false, true);

				bool removed = false;
				if (Parent != null && Parent.Childs != null)
				{
					if (Parent is TemplateComponentAccess)
					{
						if (!((TemplateComponentAccess)Parent)._childs.Remove(this))
							return false;
						removed = true;
					}
					else if (Parent is Template.ChildAccess)
					{
						if (!((Template.ChildAccess)Parent)._childs.Remove(this))
							return false;
						removed = true;
					}
				}

				if (Parent is PropertyAccess) // this is a list element
					((PropertyAccess)Parent).FixListOrdering();

				Template.SetTemplateDirty();
				return removed;
			}

			public override void Revert()
			{
				Remove();
			}

			void FixListOrdering()
			{
				if (_childs == null || !_childs.Any() || _childs.First()._internalPropertyType != PropertyAccessType.ListElement)
					return;
				for (int i = 0; i < _childs.Count; ++i)
				{
					PropertyAccess ch = (PropertyAccess)_childs[i];
					ch._id = "Item" + i; // assign list element name as index
				}
			}

			// Only to fulfill IPropertyAccess needs
			public string GetValue(float level)
			{
				return Value;
			}

			#region Copy Paste

			[Obsolete("Please don't reinvent the wheel. Just use .ToBlock() and .FromBlock() extension methods for copy'n'paste like everywhere else")]
			public static void _EditorCopy(IPropertyAccess src, IPropertyAccess dst)
			{
				var srcpa = src as PropertyAccess;
				var dstpa = dst as PropertyAccess;

				LoggingBase<UnityEngine.Object>.Assert(srcpa != null && dstpa != null);

				if (srcpa == null || dstpa == null)
					return;

				// copy block and insert on destination
				Block block = srcpa._EditorStore();
				dstpa._EditorLoad(block);
			}

			[Obsolete("Please don't reinvent the wheel. Just use .ToBlock() and .FromBlock() extension methods for copy'n'paste like everywhere else")]
			public Block _EditorStore()
			{
				// load from asset and restore new references
				List<Template> refs = new List<Template>();
				return Store(refs);
			}

			[Obsolete("Please don't reinvent the wheel. Just use .ToBlock() and .FromBlock() extension methods for copy'n'paste like everywhere else")]
			public void _EditorLoad(Block block)
			{
				// load from asset and restore new refs
				Dictionary<string, Template> references = new Dictionary<string, Template>();

				this._childs = new List<PropertyAccess>();

				LoggingBase<UnityEngine.Object>.Assert(Type != typeof(EntityTemplate), "_EditorLoad for EntityTemplate not supported");

				//simple case
				if (block.IsSimple || block.IsNull || !block.IsValid)
				{
					_value = block.Value;
				}

				//normal case
				else
				{
					_internalPropertyType = Factory<PropertyAccessType>.Instance.DeserializeBlock(block.FindChild("InternalPropertyType"), PropertyAccessType.Simple, null);
					dynamicType = block.FindChild("DynamicType").Value;
					_value = block.FindChild("Value").Value;

					Block childsBlock = block.FindChild("Childs");
					foreach (Block child in childsBlock.Children)
					{
						_childs.Add(new PropertyAccess(this, child, references));
					}
				}
				FixBackReference(true);
			}

			internal Block Store(List<Template> references)
			{
				if (!ReferenceEquals(_template, null ))
				{
					bool found = false;
					foreach (var o in references)
					{
						if (ReferenceEquals(o, this._template))
						{
							found = true;
							break;
						}
					}
					if (!found)
					{
						references.Add(this._template);
					}
					_value = this._template.evilIdentifier;
				}
				if (DynamicType == Type && _internalPropertyType == PropertyAccessType.Simple && (_childs == null || _childs.Count == 0))
					return Block.Simple(_value).Named(Id); // can take the nicer simple representation
				Block b = Block.Empty.Named(Id);

				if (_value != null)
					b = b.Add("Value", _value);
				if (DynamicType != Type)
					b = b.Add("DynamicType", dynamicType);
				b = b.Add("InternalPropertyType", Factory<PropertyAccessType>.Instance.SerializeBlock(_internalPropertyType, PropertyAccessType.Simple, true, null));
				if (_childs != null && _childs.Count > 0)
				{
					Block childsBlock = Block.Empty;
					foreach (PropertyAccess p in _childs)
						childsBlock = childsBlock.Add(p.Store(references));
					b = b.Add("Childs", childsBlock);
				}
				return b;
			}
			#endregion
		}

		#endregion

		public class InheritedChildTemplate : IEntityAccess, IHasPingableObject, INonInheritedTemplateCreator
		{
			IEntityAccess include;
			INonInheritedTemplateCreator parent;

			public bool IsValid = true;

			public InheritedChildTemplate(INonInheritedTemplateCreator parent, IEntityAccess include)
			{
				this.include = include;
				this.parent = parent;
			}

			public string OriginalName
			{
				get
				{
					if (include is InheritedChildTemplate)
						return ((InheritedChildTemplate)include).OriginalName;
					return include.Name;
				}
			}

			public string Name
			{
				get
				{
					return parent.Name + "." + include.Name.Substring(include.Name.LastIndexOf('.') + 1);
				}
				set
				{
					/* can't change this, otherwise we'd override the inherited name */
				}
			}

			public int EntityId
			{
				get
				{
					return include.EntityId;
				}
			}

			TemplateCache<IEnumerable<IComponentAccess>> componentsCache;

			public IEnumerable<IComponentAccess> Components
			{
				get
				{
					if (componentsCache == null)
						componentsCache = new TemplateCache<IEnumerable<IComponentAccess>>(() => include.Components.Select(c => new TemplateComponentAccess(this, c.Id, isInherited: true)));
					return componentsCache.Cache;
				}
			}

			public IEnumerable<IComponentAccess> NonInheritedComponents
			{
				get { return EvilEnumerable.Empty<IComponentAccess>(); }
			}

			public IEnumerable<string> RemovedComponents
			{
				get { return EvilEnumerable.Empty<string>(); }
			}

			public void AddComponent(Type componentType)
			{
				/* can't change this, otherwise we'd copy all inherited properties */
			}

			public IEntityAccess Parent
			{
				get { return parent; }
			}

			TemplateCache<IEnumerable<IEntityAccess>> childsCache;

			public IEnumerable<IEntityAccess> Childs
			{
				get
				{
					if (childsCache == null)
						childsCache = new TemplateCache<IEnumerable<IEntityAccess>>(() => include.Childs.Select(c => new InheritedChildTemplate(this, c)));
					return childsCache.Cache;
				}
			}

			public IEnumerable<IEntityAccess> NonInheritedChilds
			{
				get { return EvilEnumerable.Empty<IEntityAccess>(); }
			}

			public IEnumerable<string> RemovedChilds
			{
				get { return EvilEnumerable.Empty<string>(); }
			}

			public IEntityAccess AddChild(string name)
			{
				return GetOrCreateRealTemplate().AddChild(name);
			}

			public void RemoveFromParent()
			{
				//return include chain with removing itself
				parent.GetOrCreateRealTemplate().RemoveChild(this);
			}

			public IEntityAccess Include { get { return include; } }

			public OwnerEn Owner
			{
				// return include chain
				get
				{
					return include.Owner;
				}
				set
				{
					/* can't change this, otherwise we'd override the inherited owner */
				}
			}

			public bool IsAbstract
			{
				// return include chain
				get
				{
					return include.IsAbstract;
				}
				set
				{
					/* can't change this, otherwise we'd override the inherited isAbstract */
				}
			}

			public IServerAccess Server { get { return include.Server; } }

			public void UnremoveComponent(string id)
			{
				GetOrCreateRealTemplate().UnremoveComponent(id);
			}

			public void UnremoveChild(string id)
			{
				GetOrCreateRealTemplate().UnremoveChild(id);
			}

			public bool IsInherited { get { return true; } }

			public Template GetOrCreateRealTemplate()
			{
				var t = parent.GetOrCreateRealTemplate();
				IsValid = false;
				return (Template)t.AddChild(Name);
			}

			public UnityEngine.Object PingableObject
			{
				get
				{
					var ping = parent as IHasPingableObject;
					if (ping == null)
						return null;
					var obj = ping.PingableObject;
					if (obj == null)
						return null;
					var go = obj as GameObject;
					if (go == null && obj is Template)
						return obj;
					if (go == null && obj is UnityEngine.Component)
						go = ((UnityEngine.Component)obj).gameObject;

					if (go == null)
						return null;

					string childName = this.GetSubChildName();
					var childs = ListPool<Transform>.Get();
					try
					{
						go.GetComponentsInChildren<Transform>(true, childs);
						for (var i = 0; i < childs.Count; ++i)
						{
							Transform c = childs[i];
							if (c.parent == go.transform && c.name == childName)
								return c.gameObject;
						}
					}
					finally
					{
						ListPool<Transform>.Free(ref childs);
					}
					return null;
				}
			}

			public void MoveChild(IEntityAccess child, int delta)
			{
				/* can't change from inherited childs, etc*/
			}

			public Template GetRealTemplate()
			{
				if (include is Template)
					return (Template)include;
				else if (include is InheritedChildTemplate)
					return ((InheritedChildTemplate)include).GetRealTemplate();
				else
					return null;
			}
		}
	}
}
