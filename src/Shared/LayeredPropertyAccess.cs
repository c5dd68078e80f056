using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Seltalia.Shared
{
    /// <summary>
    /// This is a generic layered ability. You can clone an existing ability and override all or some methods.
    /// 
    /// The methods are all optional and can be left null (simply left out). All is then forwared to the target instance. The delegates should be used in a lambda expression to pass
    /// variables from the current scope.
    /// 
    /// Note that you can write this all without lambdas (manually), but that would be kind of hard!
    /// </summary>
    public class LayeredChildAccess : IChildAccess
    {
        /// <summary>
        /// Every member falls back to this target when its override delegate is null.
        /// </summary>
        public IChildAccess Target;

        public LayeredChildAccess(IChildAccess target)
        {
            this.Target = target;
        }

        public Func<string> id;
        public Func<Type> type;
        public Func<IEnumerable<IPropertyAccess>> childs;
        public Func<string, IPropertyAccess> get;
        public Func<IChildAccess> parent;
        public Func<bool> remove;
        public Action revert;
        public Func<bool> isInherited;
        public Func<IEnumerable<Attribute>> attributes;
        public Func<Type> dynamicTypeGet;
        public Action<Type> dynamicTypeSet;

        public string Id
        {
            get { return id != null ? id() : Target.Id; }
        }

        public Type Type
        {
            get { return type != null ? type() : Target.Type; }
        }

        public IEnumerable<IPropertyAccess> Childs
        {
            get { return childs != null ? childs() : Target.Childs; }
        }

        public IEnumerable<IPropertyAccess> NonInheritedChilds
        {
            // With a childs override, inheritance is filtered here from the overridden list
            // instead of asking the target.
            get { return childs != null ? childs().Where(c => !c.IsInherited) : Target.NonInheritedChilds; }
        }

        public IPropertyAccess Get(string id)
        {
            return get != null ? get(id) : Target.Get(id);
        }

        public IChildAccess Parent
        {
            get { return parent != null ? parent() : Target.Parent; }
        }

        public bool Remove()
        {
            return remove != null ? remove() : Target.Remove();
        }

        public void Revert()
        {
            if (revert != null)
                revert();
            else
                Target.Revert();
        }

        public bool IsInherited
        {
            get { return isInherited != null ? isInherited() : Target.IsInherited; }
        }

        public IEnumerable<Attribute> Attributes
        {
            get { return attributes != null ? attributes() : Target.Attributes; }
        }

        public Type DynamicType
        {
            get { return dynamicTypeGet != null ? dynamicTypeGet() : Target.DynamicType; }
            set
            {
                if (dynamicTypeSet != null)
                    dynamicTypeSet(value);
                else
                    Target.DynamicType = value;
            }
        }
    }

    /// <summary>
    /// A more detailed version of LayeredChildAccess. All IPropertyAccess-specific methods are made available (and LayeredChildAccess can be re-used).
    /// </summary>
    public class LayeredPropertyAccess : LayeredChildAccess, IPropertyAccess
    {
        public LayeredPropertyAccess(IPropertyAccess target) : base(target)
        {
        }

        /// <summary>
        /// Hides the base field with a typed view. The constructor only accepts IPropertyAccess, so
        /// this cast holds unless Target is reassigned through the base field.
        /// </summary>
        protected new IPropertyAccess Target { get { return (IPropertyAccess)base.Target; } }

        public Func<string> valueGet;
        public Action<string> valueSet;
        public Func<IPropertyAccess> addChild;
        public Action<int, int> moveChildIndex;
        public Func<PropertyAccessType> propertyType;

        public string Value
        {
            get { return valueGet != null ? valueGet() : Target.Value; }
            set
            {
                if (valueSet != null)
                    valueSet(value);
                else
                    Target.Value = value;
            }
        }

        public IPropertyAccess AddChild()
        {
            return addChild != null ? addChild() : Target.AddChild();
        }

        public void MoveChildIndex(int fromIndex, int toIndex)
        {
            if (moveChildIndex != null)
                moveChildIndex(fromIndex, toIndex);
            else
                Target.MoveChildIndex(fromIndex, toIndex);
        }

        public PropertyAccessType PropertyType
        {
            get { return propertyType != null ? propertyType() : Target.PropertyType; }
        }
    }
}
