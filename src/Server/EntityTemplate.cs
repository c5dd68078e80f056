/*
 * Describes an entity template: a name, flags set once by _Init, base templates used by IsA,
 * optional child templates, and the component templates it carries. Components live in two lists,
 * componentTemplates and incompleteComponentTemplates, and Has, Cmp and CmpList search the first
 * before the second. They match by assignability, so asking for a base or interface type finds
 * derived components. The nested IncompleteComponentTemplateInfo keeps a stack of Blocks whose
 * first entry is the component's default block, and a property is read from the newest block that
 * defines it. _Init must run before BaseTypes or IsA are used, since baseTypes is assigned only
 * there.
 */
namespace Seltalia.Server
{
	using Shared;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Reflection;
	
	[DebuggerDisplayAttribute("Template {Name}")]
	public class EntityTemplate
	{
		/// <summary>
		/// Null until the first _AddChild; Childs hides this by returning an empty list.
		/// </summary>
		private List<EntityTemplate> childs;
		private List<EntityTemplate> baseTypes;
		internal List<IComponentTemplate> componentTemplates = new List<IComponentTemplate>();
		/// <summary>
		/// May be null: the initializer sets it to null when a template ends up with no incomplete
		/// components, so every reader checks for null.
		/// </summary>
		internal List<IncompleteComponentTemplateInfo> incompleteComponentTemplates = new List<IncompleteComponentTemplateInfo>();


		public EntityTemplate()
		{
			Name = "Dynamic";
		}
		
		public EntityTemplate(string name)
		{
			Name = name;
		}
		
		public string Name { get; private set; }
		
		public OwnerEn Owner { get; private set; }
		
		/// <summary>
		/// The cast gives both operands of ?? the type IList, so an empty list can stand in while
		/// childs is still null.
		/// </summary>
		public IList<EntityTemplate> Childs { get { return (IList<EntityTemplate>)childs ?? Shared.EvilEnumerable.Empty<EntityTemplate>(); }}
		
		public EntityTemplate Child(string name)
		{
			if (childs == null)
				return null;
			for (int i = 0; i < childs.Count; i++)
			{
				// Compares only the part after the last '.', so for a child named "A.B.C" the
				// lookup name is "C"; a name without a dot is compared whole, because LastIndexOf
				// returns -1 and Substring then starts at 0.
				if (childs[i].Name.Substring(childs[i].Name.LastIndexOf('.') + 1) == name)
					return childs[i];
			}
			return null;
		}
		
		public bool IsActive { get; private set; }
		/// <summary>
		/// Throws before _Init has run, since baseTypes is only assigned there; callers get a
		/// read-only wrapper, not the list itself.
		/// </summary>
		public IList<EntityTemplate> BaseTypes { get { return baseTypes.AsReadOnly(); }}
		public int SceneEntityId { get; private set; }
		/// <summary>
		/// Any nonzero id, negative ones included, marks a scene template.
		/// </summary>
		public bool IsSceneTemplate { get { return SceneEntityId != 0; }} 
		
		public static EntityTemplate CreateEmptyDynamic()
		{
			var res = new EntityTemplate();
			// Not abstract, scene id 0, no bases, invalid owner, active.
			res._Init(false, 0, null, OwnerEn.Invalid, true);
			return res;
		}
		
		public bool IsDynamic
		{
			get
			{
				// Compares by name only, so a template built with the name "Dynamic" through the
				// other constructor also counts as dynamic.
				return Name == "Dynamic";
			}
		}

		public bool IsAbstract { get; private set; }

		public bool Has<T>() where T : IComponent
		{
			return Has(typeof(T));
		}
		
		public bool Has(Type type)
		{
			// Because derived types match, Has(typeof(IComponent)) is true for any template with
			// at least one component.
			if (componentTemplates.Any(c => type.IsAssignableFrom(c.ComponentType)))
				return true;
			var incomplete = this.incompleteComponentTemplates;
			if (incomplete != null && incomplete.Any(c => type.IsAssignableFrom(c.ComponentType)))
				return true;		
			return false;
		}
		
		public IComponentTemplate Cmp<T>() where T : IComponent
		{
			return Cmp(typeof(T));
		}
		
		public IComponentTemplate Cmp(Type type)
		{
			// Returns the first match, and an entry in the complete list wins over an incomplete
			// one of the same type.
			var fir = componentTemplates.FirstOrDefault(te => type.IsAssignableFrom(te.ComponentType));
			if (fir != null)
				return fir;
			if (incompleteComponentTemplates != null)
			{
				foreach (var info in incompleteComponentTemplates)
				{
					if (type.IsAssignableFrom(info.ComponentType))
						return info;
				}
			}
			return null;
		}
		
		public IEnumerable<IComponentTemplate> CmpList<T>() where T : IComponent
		{
			return CmpList(typeof (T));
		}
		
		public IEnumerable<IComponentTemplate> CmpList(Type type)
		{
			if (type == null)
			{
				// A null type yields every component, complete entries first, then incomplete
				// ones.
				foreach (var cmp in CmpList())
					yield return cmp;
			}
			else
			{
				foreach (var cmp in componentTemplates)
				{
					if (type.IsAssignableFrom(cmp.ComponentType))
						yield return cmp;
				}
				var incomplete = incompleteComponentTemplates;
				if (incomplete != null)
				{
					foreach (var info in incomplete)
					{
						if (type.IsAssignableFrom(info.ComponentType))
							yield return info;
					}
				}
			}
		}

		public IEnumerable<IComponentTemplate> CmpList()
		{
			if (incompleteComponentTemplates == null)
				return componentTemplates;
			// Select casts each entry so both sequences have the element type IComponentTemplate
			// that Concat needs.
			return componentTemplates.Concat(incompleteComponentTemplates.Select(i => (IComponentTemplate)i));
		}
		
		public bool IsA(EntityTemplate template)
		{
			if (template == this)
				return true;
			// A null template counts as a match, so IsA(null) is true for every template.
			if (template == null)
				return true;
			// Searches depth-first, so an ancestor at any depth matches.
			foreach (EntityTemplate baseTemplate in baseTypes)
			{
				if (baseTemplate.IsA(template))
					return true;
			}
			return false;
		}
		
		internal void _Init(bool isAbstract, int sceneEntityId, List<EntityTemplate> bases, OwnerEn owner, bool isActive)
		{
			IsAbstract = isAbstract;
			SceneEntityId = sceneEntityId;
			// A null list becomes empty so BaseTypes and IsA can iterate without a null check.
			baseTypes = bases ?? new List<EntityTemplate>();
			Owner = owner;
			IsActive = isActive;
		}
		
		internal void _AddChild(EntityTemplate template)
		{
			if (childs == null)
				childs = new List<EntityTemplate>();
			childs.Add(template);
		}
		
		public override string ToString()
		{
			return Name;
		}
		
		public static EntityTemplate Parse(string value)
		{
			return EntityFactory.Instance.GetEntityTemplate(value);
		}
		
		internal class IncompleteComponentTemplateInfo : IComponentTemplate
		{
			/// <summary>
			/// Built lazily by the members property and keyed by persistable property name.
			/// </summary>
			private Dictionary<string, MemberInfo> _members;
			/// <summary>
			/// Index 0 holds the component's default block; the initializer appends later blocks
			/// after it, and the last one has precedence.
			/// </summary>
			public List<Block> Blocks = new List<Block>();
			
			public IncompleteComponentTemplateInfo(Type componentType, Block componentDefaultBlock, EntityTemplate template)
			{
				ComponentType = componentType;
				Blocks.Add(componentDefaultBlock);
				Template = template;
			}

			public Type ComponentType { get; private set; }
			public EntityTemplate Template { get; private set; }

			/// <summary>
			/// Computed on first access and cached; ToDictionary throws if two persistable members
			/// share a property name.
			/// </summary>
			Dictionary<string, MemberInfo> members { get { return _members ?? (_members = ComponentUtils.GetPersistableMembers(ComponentType).ToDictionary(c => c.GetPropertyName())); }}

			public override string ToString()
			{
				if (ComponentType == null)
					return "<null>";
				return ComponentType.GetComponentName();
			}
			
			public object GetDefaultValue(string propertyName)
			{
				bool hasValue;
				return GetDefaultValue(propertyName, out hasValue);
			}
			
			public object GetDefaultValue(string propertyName, out bool hasValue)
			{
				MemberInfo m;
				// An unknown property name returns null with hasValue false.
				if (!members.TryGetValue(propertyName, out m))
				{
					hasValue = false;
					return null;
				}
				return InternGetDefaultValue(propertyName, m, false, out hasValue);
			}

			private object InternGetDefaultValue(string propertyName, MemberInfo m, bool skipDefaultBlock, out bool hasValue)
			{
				// Searches from the newest block back to the oldest. With skipDefaultBlock the
				// loop stops before index 0. For Blocks [default, base, own], a property set in
				// both base and own is read from own. A property found only in the default block
				// counts as found only when the default is not skipped.
				var skip = skipDefaultBlock ? 1 : 0;
				for (int i = Blocks.Count-1; i >= skip; i--)
				{
					var child = Blocks[i].FindChild(propertyName);
					if (!child.IsValid)
						continue;
					hasValue = true;
					// Deserializes into a fresh value, with no existing instance and a new
					// context.
					return Factory.Instance(m.GetMemberType()).DeserializeBlock(child, null, new SerializationContext());
				}
				hasValue = false;
				// Nothing found: the member type's default value is returned with hasValue false.
				return m.GetMemberType().GetDefaultValue();
			}

			/// <summary>
			/// Writes only properties that a non-default block overrides; every other member keeps
			/// the value the component already has.
			/// </summary>
			public void Apply(IComponent component, SerializationContext context)
			{
				foreach (var kv in members)
				{
					bool hasValue;
					var value = InternGetDefaultValue(kv.Key, kv.Value, true, out hasValue);
					if (hasValue)
						kv.Value.SetValue(component, value);
				}
			}

			private object InternGetDerivedValue(string propertyName, MemberInfo m, IComponent component, SerializationContext context, out bool hasValue)
			{
				const int skip = 1;
				for (int i = Blocks.Count - 1; i >= skip; i--)
				{
					var child = Blocks[i].FindChild(propertyName);
					if (!child.IsValid)
						continue;
					hasValue = true;
					// Passes the component's current value, so the block is deserialized onto it
					// with the caller's context rather than into a new object.
					var value = m.GetValue(component);
					return Factory.Instance(m.GetMemberType()).DeserializeBlock(child, value, context);
				}
				hasValue = false;
				return m.GetMemberType().GetDefaultValue();
			}

			public void ApplySaveGame(IComponent component, SerializationContext context)
			{
				if (component is Serialization.IPersistableComponentHelper)
				{
					// Helper components deserialize only the last block, not a merge of all
					// blocks.
					if (Blocks.Count > 0)
						((Serialization.IPersistableComponentHelper)component).DeserializeBlock(component, null, Blocks[Blocks.Count - 1], context);
				}
				else
				{
					foreach (var kv in members)
					{
						bool hasValue;
						var value = InternGetDerivedValue(kv.Key, kv.Value, component, context, out hasValue);
						if (hasValue)
							kv.Value.SetValue(component, value);
					}
				}

			}
		}
	}
	
}
