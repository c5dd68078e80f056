/*
 * Gives access to one component of a template entity and to its properties. Each property is
 * resolved in a fixed order: first the component's own stored entries, then the same component
 * type found on the entity's Include chain or among its originals, then a default built from the
 * type's persistable member. An inherited component stores no properties of its own. It shows
 * every property of the matching parent component, wrapped as an InheritedPropertyAccess. Store
 * and Load turn the own entries into a named Block and back. Remove and Revert act through the
 * entity, which must implement INonInheritedTemplateCreator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[Serializable]
	public class TemplateComponentAccess : IHasPingableObject, IChildAccess, IComponentAccess
	{
		[UnityEngine.SerializeField]
		public string _id;

		/// <summary>
		/// Property values stored on this component itself; null means it has none.
		/// </summary>
		[UnityEngine.SerializeField]
		public List<Template.PropertyAccess> _childs;

		/// <summary>
		/// When true, every property comes from the nearest parent component of the same type, and
		/// _childs is not consulted.
		/// </summary>
		[UnityEngine.SerializeField]
		private bool isInherited;

		private IEntityAccess entity;

		/// <summary>
		/// Built on the first read of Childs through CreateChildCache and held by a TemplateCache.
		/// </summary>
		private TemplateCache<IPropertyAccess[]> childsCache;

		/// <summary>
		/// Filled on the first read of Attributes; an unresolved type caches an empty array, so
		/// later reads do not retry.
		/// </summary>
		[NonSerialized]
		private Attribute[] attributesCache;

		public TemplateComponentAccess()
		{
		}

		public TemplateComponentAccess(IEntityAccess entity, string id, bool isInherited = false)
		{
			_id = id;
			this.entity = entity;
			this.isInherited = isInherited;
		}

		public string Id
		{
			get { return _id; }
		}

		public IChildAccess Parent
		{
			get { return null; }
		}

		/// <summary>
		/// Comes from the entity when it implements IHasPingableObject, otherwise null.
		/// </summary>
		public UnityEngine.Object PingableObject
		{
			get
			{
				var pingable = entity as IHasPingableObject;
				return pingable != null ? pingable.PingableObject : null;
			}
		}

		public IEntityAccess Entity
		{
			get { return entity; }
		}

		public bool IsInherited
		{
			get { return isInherited; }
		}

		public void MakeNonInherited()
		{
			isInherited = false;
		}

		/// <summary>
		/// Walks entity.Include, then that include's Include, and so on, nearest first, and returns
		/// the first component of the same Type; returns null when the type cannot be resolved.
		/// </summary>
		private IComponentAccess FindInParents()
		{
			if (Type == null)
				return null;

			for (var include = entity.Include; include != null; include = include.Include)
			{
				var component = GenericAccessExtensions.Cmp(include, Type);
				if (component != null)
					return component;
			}

			return null;
		}

		/// <summary>
		/// The cast throws if the entity does not implement INonInheritedTemplateCreator.
		/// </summary>
		private Template CreateTemplate()
		{
			return ((INonInheritedTemplateCreator)Entity).GetOrCreateRealTemplate();
		}

		public IEnumerable<IPropertyAccess> Childs
		{
			get
			{
				if (childsCache == null)
					childsCache = new TemplateCache<IPropertyAccess[]>(CreateChildCache);

				return childsCache.Cache;
			}
		}

		/// <summary>
		/// An inherited component wraps each of its parent's properties. A component whose type is
		/// unresolved returns only its raw own entries. Otherwise the own entries are merged with
		/// inherited and default ones.
		/// </summary>
		private IPropertyAccess[] CreateChildCache()
		{
			if (isInherited)
			{
				var inheritedFrom = FindInParents();
				if (inheritedFrom != null)
					return inheritedFrom.Childs.Select(p => WrapInherited(p)).ToArray();

				// A missing parent is logged and yields no properties rather than throwing.
				LoggingBase<UnityEngine.Object>.Fail("Could not find parent of inherited component {0} at {1}", this, Entity);
				return new IPropertyAccess[0];
			}

			if (Type == null)
				return NonInheritedChilds.ToArray();

			return GetChildsByMembers(Type).ToArray();
		}

		public IEnumerable<IPropertyAccess> NonInheritedChilds
		{
			get
			{
				if (_childs != null)
					return _childs.Cast<IPropertyAccess>();

				return EvilEnumerable.Empty<IPropertyAccess>();
			}
		}

		public IEnumerable<Attribute> Attributes
		{
			get
			{
				if (attributesCache == null)
					attributesCache = GetAttributes() ?? new Attribute[0];

				return attributesCache;
			}
		}

		private Attribute[] GetAttributes()
		{
			var type = Type;
			if (type == null)
				return null;

			return TypeUtils.GetCustomAttributes<Attribute>((ICustomAttributeProvider)type);
		}

		public Type Type
		{
			get { return GenericAccessExtensions.GetComponentType(this); }
		}

		/// <summary>
		/// The setter ignores its value, so the dynamic type always follows Type.
		/// </summary>
		public Type DynamicType
		{
			get { return Type; }
			set { }
		}

		public bool Remove()
		{
			return CreateTemplate().RemoveComponent(Id, true);
		}

		/// <summary>
		/// If a parent has this component, it turns into an inherited one: its own properties are
		/// detached from it and cleared, and its record is removed from the real template. Without
		/// a parent, the whole component is removed.
		/// </summary>
		public void Revert()
		{
			if (isInherited)
				return;

			if (FindInParents() != null)
			{
				isInherited = true;

				if (_childs != null)
				{
					foreach (var child in _childs)
						child.FixBackReference(false, false);

					_childs.Clear();
				}

				CreateTemplate().RemoveComponent(Id, false);
			}
			else
			{
				Remove();
			}
		}

		public override string ToString()
		{
			return Id;
		}

		/// <summary>
		/// Copies the own properties by storing the source to a Block and loading that into the
		/// destination with fresh reference collections; it returns silently when either side is
		/// another implementation.
		/// </summary>
		public static void _EditorCopyProperty(IComponentAccess src, IComponentAccess dst)
		{
			var source = src as TemplateComponentAccess;
			var destination = dst as TemplateComponentAccess;

			LoggingBase<UnityEngine.Object>.Assert(source != null && destination != null);

			if (source == null || destination == null)
				return;

			var references = new List<Template>();
			var block = source.Store(references);
			var loadReferences = new Dictionary<string, Template>();
			destination.Load(block, loadReferences);
		}

		internal Block Store(List<Template> references)
		{
			var block = Block.Empty.Named(Id);

			if (_childs != null)
			{
				foreach (var child in _childs)
					block = block.Add(child.Store(references));
			}

			return block;
		}

		/// <summary>
		/// Replaces any existing own entries with one PropertyAccess per child block.
		/// </summary>
		internal void Load(Block block, Dictionary<string, Template> references)
		{
			_childs = new List<Template.PropertyAccess>();

			foreach (Block child in block.Children)
				_childs.Add(new Template.PropertyAccess(this, child, references));
		}

		/// <summary>
		/// Returns one entry per persistable member, in member order. An own entry wins; otherwise
		/// the first original holding that id is used, latest first; otherwise a default is built
		/// from the member.
		/// </summary>
		protected IEnumerable<IPropertyAccess> GetChildsByMembers(Type type)
		{
			var result = new List<IPropertyAccess>();
			IChildAccess[] originals = null;

			foreach (MemberInfo member in ComponentUtils.GetPersistableMembers(type))
			{
				string propertyId = ClassTools.GetPropertyName(member);

				var own = _childs == null ? null : _childs.FirstOrDefault(c => c.Id == propertyId);

				if (own != null)
				{
					result.Add(own);
					continue;
				}

				bool found = false;

				// Originals are fetched at most once, and only when some member lacks an own
				// entry.
				if (originals == null)
					originals = GenericAccessExtensions.GetOriginalsLatestFirst(this).ToArray();

				foreach (var original in originals)
				{
					var property = original.Get(propertyId);
					if (property != null)
					{
						result.Add(new Template.InheritedPropertyAccess(property, this, PingableObject));
						found = true;
						break;
					}
				}

				if (!found)
					result.Add(new Template.InheritedPropertyAccess(PingableObject, member, this));
			}

			// Own entries whose id matches no member are appended, so a stored value for a member
			// the type no longer has is still listed.
			if (_childs != null)
			{
				foreach (var child in _childs)
				{
					var current = child;
					if (!result.Any(ch => ch.Id == current.Id))
						result.Add(current);
				}
			}

			return result;
		}

		/// <summary>
		/// Resolves a single id in the same order that GetChildsByMembers uses. It returns null
		/// when nothing matches, or when the type is unresolved and no own entry exists.
		/// </summary>
		public IPropertyAccess Get(string id)
		{
			if (isInherited)
			{
				var inheritedFrom = FindInParents();
				if (inheritedFrom != null)
				{
					var property = inheritedFrom.Get(id);
					if (property != null)
						return new Template.InheritedPropertyAccess(property, this, PingableObject);
				}

				return null;
			}

			if (_childs != null)
			{
				var own = _childs.FirstOrDefault(ch => ch._id == id);
				if (own != null)
					return own;
			}

			if (Type == null)
				return null;

			foreach (IChildAccess original in GenericAccessExtensions.GetOriginalsLatestFirst(this))
			{
				var property = original.Get(id);
				if (property != null)
					return new Template.InheritedPropertyAccess(property, this, PingableObject);
			}

			// DynamicType equals Type here, so the member search uses the same type as the merge.
			MemberInfo member = ComponentUtils.GetPersistableMembers(DynamicType).FirstOrDefault(m => ClassTools.GetPropertyName(m) == id);

			if (member == null)
				return null;

			return new Template.InheritedPropertyAccess(PingableObject, member, this);
		}

		private IPropertyAccess WrapInherited(IPropertyAccess property)
		{
			return new Template.InheritedPropertyAccess(property, this, PingableObject);
		}
	}
}
