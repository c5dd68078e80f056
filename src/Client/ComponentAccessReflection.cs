/*
 * Wraps one live component for editing: Childs and Get turn its persistable fields and properties
 * into GenericReflectionPropertyAccess nodes that read the component through a closure, Entity
 * wraps the entity that owns it, and Revert resets it. No copy of the data is kept, so every read
 * and write through these nodes reaches the live component directly.
 */
using Seltalia.Shared;
using System;
using Seltalia.Server;
using System.Collections.Generic;
using System.Reflection;

namespace Seltalia.Client
{
    public class ComponentAccessReflection : IChildAccess, IComponentAccess
    {
        private IComponent component;

        bool debug;

        public ComponentAccessReflection(IComponent component, bool debug = false)
        {
            this.component = component;
            this.debug = debug;
        }

        public string Id
        {
            get { return ComponentUtilsServer.GetComponentName(component); }
        }

        public IEnumerable<IPropertyAccess> Childs
        {
            get
            {
                // A null component yields an empty sequence instead of failing on GetType.
                if (component == null)
                    yield break;

                // GetPersistableInfos filters and caches members per type; the debug flag selects
                // the wider debug filter and its separate cache.
                foreach (MemberInfo member in GenericPropertyAccessBase.GetPersistableInfos(component.GetType(), debug))
                    yield return
                        new GenericReflectionPropertyAccess(this, () => component, member, debug);
            }
        }

        public IEnumerable<IPropertyAccess> NonInheritedChilds
        {
            get
            {
                return Childs;
            }
        }

        public IPropertyAccess Get(string id)
        {
            if (component == null)
                return null;
            MemberInfo info = component.GetType().GetFieldOrProperty(id, true, null);
            return info == null
                ? null
                : new GenericReflectionPropertyAccess(this, () => component, info, debug);
        }

        public IEntityAccess Entity
        {
            get
            {
                return component.Entity == null ? null : new EntityAccessReflection(component.Entity);
            }
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same component instance (== on an interface
        /// type compares references) and equal entity wrappers. Fresh wrappers made on each
        /// enumeration of EntityAccessReflection.Components therefore still match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherComponent = obj as ComponentAccessReflection;
            return otherComponent != null && component == otherComponent.component && Equals(Entity, otherComponent.Entity);
        }

        public override int GetHashCode()
        {
            return component.GetHashCode() ^ (Entity == null ? 0 : Entity.GetHashCode());
        }

        public bool IsInherited
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Filled on first read and kept for this wrapper's lifetime; a null component caches an
        /// empty array.
        /// </summary>
        private Attribute[] attributeCache;
        public IEnumerable<Attribute> Attributes
        {
            get { return attributeCache ?? (attributeCache = component == null ? new Attribute[0] : TypeUtils.GetCustomAttributes(component.GetType())); }
        }


        public System.Type Type
        {
            get { return this.GetComponentType(); }
        }

        public System.Type DynamicType
        {
            get { return Type; }
            set { }
        }

        public bool Remove()
        {
            return false;
        }

        /// <summary>
        /// Order matters: each persistable member is first set to its type's default, then the
        /// component's template, if it has one, is applied on top, so template values win over the
        /// defaults.
        /// </summary>
        public void Revert()
        {
            foreach (MemberInfo member in ComponentUtils.GetPersistableMembers(this.Type))
                member.SetValue(component, member.GetMemberType().GetDefaultValue());
            IComponentTemplate template = component.GetTemplate();
            if (template != null)
                template.Apply(component, new SerializationContext());
        }

        public IChildAccess Parent
        {
            get { return null; }
        }
    }
}
