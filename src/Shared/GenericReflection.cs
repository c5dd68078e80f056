/*
 * Classifies types for reflective editing as Simple (edited as one value), List (indexed items) or
 * Combined (named members), then walks live object graphs using that classification.
 * GenericReflection.Get tries registered selectors first, then the fallbacks, and caches the first
 * non-null answer for each type. GenericPropertyAccessBase builds on this: subclasses supply
 * DoGetValue and DoSetValue, and Childs, Get, Value and AddChild use the runtime type of the
 * current value to decide how to expand, index, serialize or extend it. Member lists are computed
 * once per type and debug flag and then shared.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Shared
{
    /// <summary>
    /// Lets a class force its own classification; only ByAttributeSelector reads it, and that
    /// selector runs only when no earlier selector has answered.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GenericReflectionAttribute : Attribute
    {
        public GenericReflection.TypeEn Type;
        public GenericReflectionAttribute(GenericReflection.TypeEn type)
        {
            Type = type;
        }
    }

    public static class GenericReflection
    {
        public enum TypeEn
        {
            Simple,
            List,
            Combined,
            /// <summary>
            /// Primitive has the same value as Simple, so any switch case on Simple also handles
            /// Primitive.
            /// </summary>
            Primitive = Simple,
        }
        public struct GenericProperty
        {
            public string Id;
            public GenericType Type;
        }
        public interface GenericType
        {
            TypeEn Type { get; }
            IEnumerable<GenericProperty> GetChilds(Func<object> getInstance);
        }
        public delegate GenericType Selector(Type type);

        /// <summary>
        /// Shared zero-length result that GetChilds returns when there is nothing to enumerate.
        /// </summary>
        public static GenericReflection.GenericProperty[] empty = new GenericReflection.GenericProperty[]{};
        /// <summary>
        /// Holds the classification for each type. It never holds null: the seeded entries are
        /// non-null, Get stores only non-null selector answers, and the last fallback selector
        /// answers for every type.
        /// </summary>
        static Dictionary<Type, GenericType> cache = new Dictionary<Type, GenericType>();

        static List<Selector> selectors = new List<Selector>();
        static List<Selector> fallbackSelectors = new List<Selector>();

        static GenericReflection()
        {
            cache.Add(typeof(float), new GenericReflectionPrimitive());
            cache.Add(typeof(int), new GenericReflectionPrimitive());
            cache.Add(typeof(double), new GenericReflectionPrimitive());
            cache.Add(typeof(bool), new GenericReflectionPrimitive());
            cache.Add(typeof(string), new GenericReflectionPrimitive());
            cache.Add(typeof(RefCountedBool), new GenericReflectionPrimitive());

            // Fallback order decides which classification wins. Collections come first; then
            // components, entities and types marked NoAliasingAttribute are kept whole as Simple;
            // then types with a simple serializer; then the class attribute; finally every other
            // type becomes Combined.
            fallbackSelectors.Add(GenericReflectionCollection.Selector);
            fallbackSelectors.Add(GenericReflectionPrimitive.EntityAndComponentSelector);
            fallbackSelectors.Add(GenericReflectionPrimitive.SelectorBySimpleSerialization);
            fallbackSelectors.Add(GenericReflectionObject.ByAttributeSelector);
            fallbackSelectors.Add(GenericReflectionObject.Selector);
        }

        /// <summary>
        /// Registered selectors are tried before all fallbacks. A type already in the cache keeps
        /// its earlier answer, so a selector must be registered before that type is first resolved.
        /// </summary>
        public static void Register(Selector selector)
        {
            selectors.Add(selector);
        }

        public static GenericType Get(Type type)
        {
            GenericType tmpChildren;
            // FirstOrDefault stops at the first non-null answer, so later selectors are never
            // called. For example, for int[] the collection selector answers and the object
            // selector does not run.
            if (!cache.TryGetValue(type, out tmpChildren))
                cache.Add(type, tmpChildren =
                    (from s in selectors.Concat(fallbackSelectors)
                     let c = s(type)
                     where c != null
                     select c).FirstOrDefault());
            return tmpChildren;
        }
    }

    /// <summary>
    /// Stores the answer for T in a static field of each closed generic type, so the dictionary is
    /// looked up only on the first call.
    /// </summary>
    public static class GenericReflection<T>
    {
        static GenericReflection.GenericType properties;
        public static GenericReflection.GenericType Get()
        {
            if (properties == null)
                properties = GenericReflection.Get(typeof(T));
            return properties;
        }
    }

    public class GenericReflectionPrimitive : GenericReflection.GenericType
    {
        public GenericReflectionPrimitive()
        {
        }

        public GenericReflection.TypeEn Type { get { return GenericReflection.TypeEn.Simple; } }
        public IEnumerable<GenericReflection.GenericProperty> GetChilds(Func<object> getInstance)
        {
            return GenericReflection.empty;
        }

        static internal GenericReflection.GenericType SelectorBySimpleSerialization(Type type)
        {
            if (SimpleSerializer.HasSerializer(type))
                return new GenericReflectionPrimitive();
            return null;
        }
        
        /// <summary>
        /// Components and entities count as Simple, so a property that holds one is not expanded
        /// into its members.
        /// </summary>
        static internal GenericReflection.GenericType EntityAndComponentSelector(Type type)
        {
            if (typeof(IComponent).IsAssignableFrom(type) || typeof(Entity).IsAssignableFrom(type) || (type.GetCustomAttribute<NoAliasingAttribute>() != null))
                return new GenericReflectionPrimitive();
            return null;
        }
    }

    public class GenericReflectionCollection : GenericReflection.GenericType
    {
        public GenericReflectionCollection() { }
        /// <summary>
        /// Examples: int[] and Dictionary&lt;K,V&gt; pass the first test (array or non-generic
        /// ICollection); HashSet&lt;T&gt; implements only ICollection&lt;T&gt; and passes the
        /// second; a property typed as plain IEnumerable&lt;T&gt; passes neither.
        /// </summary>
        static internal GenericReflection.GenericType Selector(Type type)
        {
            if (type.IsArray || typeof(ICollection).IsAssignableFrom(type))
                return new GenericReflectionCollection();
            if (type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
            {
                Type[] args = type.GetGenericArguments();
                if (args.Length == 1 && typeof(ICollection<>).MakeGenericType(args).IsAssignableFrom(type))
                    return new  GenericReflectionCollection();
            }
            return null;
        }

        public GenericReflection.TypeEn Type { get { return GenericReflection.TypeEn.List; } }
        public IEnumerable<GenericReflection.GenericProperty> GetChilds(Func<object> getInstance)
        {
            // Needs a live instance, because items are counted by enumerating it; a null getter or
            // a null value gives no children.
            if (getInstance == null)
                return GenericReflection.empty;
            object instance = getInstance();
            if (instance == null)
                return GenericReflection.empty;
            var list = instance as IEnumerable;
            if (list != null)
            {
                List<GenericReflection.GenericProperty> result = new List<GenericReflection.GenericProperty>();
                int i = 0;
                // Every item gets the classification of the collection's element type rather than
                // of its own runtime type. Ids run Item0, Item1 and so on in enumeration order.
                Type elemType = instance.GetType().GetListType();

                foreach (var item in list)
                {
                    GenericReflection.GenericProperty prop = new GenericReflection.GenericProperty()
                    {
                        Id = "Item" + i,
                        Type = GenericReflection.Get(elemType)
                    };
                    result.Add(prop);
                    i++;
                }
                return result;
            }
            else
                return GenericReflection.empty;
        }
    }

    public class GenericReflectionObject : GenericReflection.GenericType
    {
        public GenericReflectionObject() { }

        static public GenericReflection.GenericType ByAttributeSelector(Type type)
        {
            GenericReflectionAttribute attribute = type.GetCustomAttribute<GenericReflectionAttribute>();
            if (attribute == null)
                return null;
            switch (attribute.Type)
            {
                case GenericReflection.TypeEn.Simple: return new GenericReflectionPrimitive();
                case GenericReflection.TypeEn.List: return new GenericReflectionCollection();
                case GenericReflection.TypeEn.Combined: return new GenericReflectionObject() { _type = type };
                default: return null;
            }
        }

        /// <summary>
        /// Catch-all: it always returns an answer, so every type ends up with a classification.
        /// </summary>
        static public GenericReflection.GenericType Selector(Type type)
        {
            return new GenericReflectionObject() { _type = type };
        }

        /// <summary>
        /// Member list for _type, built on the first GetChilds call and reused afterwards.
        /// getInstance is not consulted because the members depend only on the type, and the
        /// non-debug filter is used.
        /// </summary>
        List<GenericReflection.GenericProperty> childs;
        System.Type _type;
        public GenericReflection.TypeEn Type { get { return GenericReflection.TypeEn.Combined; } }
        public IEnumerable<GenericReflection.GenericProperty> GetChilds(Func<object> getInstance)
        {
            if (childs == null)
            {
                childs = new List<GenericReflection.GenericProperty>();
                foreach (MemberInfo info in GenericPropertyAccessBase.GetPersistableInfos(_type, false))
                {
                    childs.Add(new GenericReflection.GenericProperty()
                    {
                        Id = info.GetPropertyName(),
                        Type = GenericReflection.Get(info.GetMemberType())
                    });
                }
            }
            return childs;
        }
    }

    public abstract class GenericPropertyAccessBase : IChildAccess, IPropertyAccess
    {
        private bool debug;
        public bool IsInherited
        {
            get { return false; }
        }

        IChildAccess parent;
        public IChildAccess Parent
        {
            get { return parent; }
        }

        public virtual IEnumerable<Attribute> Attributes
        {
            get
            {
                return EvilEnumerable.Empty<Attribute>();
            }
        }

        /// <summary>
        /// A slot whose parent's declared type is enumerable counts as an item of that list; any
        /// other slot counts as a named member.
        /// </summary>
        public virtual PropertyAccessType PropertyType
        {
            get
            {
                if (Parent != null && typeof(IEnumerable).IsAssignableFrom(Parent.Type))
                    return PropertyAccessType.ListChild;
                else
                    return PropertyAccessType.ChildOrProperty;
            }
        }

        public abstract string Id { get; }

        public abstract System.Type Type { get; }

        public GenericPropertyAccessBase(IChildAccess parent, bool debug)
        {
            this.parent = parent;
            this.debug = debug;
        }

        public virtual void MoveChildIndex(int fromIndex, int toIndex)
        {
        }

        /// <summary>
        /// Clears the slot to its default instead of deleting it and returns false, so the slot
        /// stays in its parent.
        /// </summary>
        public virtual bool Remove()
        {
            Revert();
            return false;
        }

        /// <summary>
        /// Uses the default of the declared Type rather than of the runtime type of the current
        /// value.
        /// </summary>
        public void Revert()
        {
            DoSetValue(Type.GetDefaultValue());
        }

        /// <summary>
        /// Runtime type of the current value, falling back to the declared Type when the value is
        /// null.
        /// </summary>
        public System.Type DynamicType
        {
            get
            {
                object value = DoGetValue();
                return value == null ? Type : value.GetType();
            }
            // Replaces the value with a new instance of the given type. The current value must be
            // non-null and the type must be constructible without arguments. Only fields whose
            // name and field type both match are copied; all other fields keep the new instance's
            // values.
            set
            {
                object oldValue = DoGetValue();
                object newValue = Activator.CreateInstance(value);
                foreach (FieldInfo @field in oldValue.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy))
                {
                    FieldInfo newField = value.GetField(@field.Name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
                    if (newField != null && newField.FieldType == @field.FieldType)
                        newField.SetValue(newValue, @field.GetValue(oldValue));
                }
                DoSetValue(newValue);
            }
        }

        /// <summary>
        /// Two caches are needed because the debug and normal filters give different member lists
        /// for the same type.
        /// </summary>
        private static Dictionary<Type, IEnumerable<MemberInfo>> persistInfoCache = new Dictionary<Type, IEnumerable<MemberInfo>>();
        private static Dictionary<Type, IEnumerable<MemberInfo>> persistInfoCacheDebug = new Dictionary<Type, IEnumerable<MemberInfo>>();
        public static IEnumerable<MemberInfo> GetPersistableInfos(Type type, bool debug)
        {
            Dictionary<Type, IEnumerable<MemberInfo>> cache = debug ? persistInfoCacheDebug : persistInfoCache;
            IEnumerable<MemberInfo> result;
            if (!cache.TryGetValue(type, out result))
            {
                var allFields = type.GetAllFields();
                // The debug filter keeps every member except one whose type is exactly
                // IEnumerable<T> and which is neither persistable nor marked ShowInInspector. For
                // example, an unmarked List<int> field is kept but an unmarked IEnumerable<int>
                // field is not.
                if (debug)
                    allFields = allFields.Where(t => t.IsPersistable() || t.GetCustomAttribute<ShowInInspectorAttribute>() != null || !t.GetMemberType().IsGenericType || t.GetMemberType().GetGenericTypeDefinition() != typeof(IEnumerable<>));
                else
                    allFields = allFields.Where(t => t.IsPersistable() || t.GetCustomAttribute<ShowInInspectorAttribute>() != null);
                // In play mode a member is replaced by the property of the same name when that
                // property can be both read and written. Whatever isPlaying is at the first
                // request for a type is what gets cached.
                if (UnityEngine.Application.isPlaying)
                    allFields = allFields
                        .Select(p =>
                        {
                            var prop = type.GetPropertyOrField(p.GetPropertyName());
                            if (prop is PropertyInfo && ((PropertyInfo)prop).CanRead && ((PropertyInfo)prop).CanWrite)
                                return prop;
                            else
                                return p;
                        })
                        .ToArray();
                // Stored as an array, so the filters and lookups run once instead of on every
                // enumeration.
                cache.Add(type, result = allFields.ToArray());
            }
            return result;
        }

        public IEnumerable<IPropertyAccess> Childs
        {
            get
            {
                // Classifies the runtime value, so a slot declared as a base type but holding a
                // list or a derived class expands according to what it actually holds.
                Type type = DynamicType;
                var selector = GenericReflection.Get(type);
                switch(selector.Type)
                {
                    case GenericReflection.TypeEn.Simple: return EvilEnumerable.Empty<IPropertyAccess>();
                    case GenericReflection.TypeEn.List: return GetChildsByList(selector);
                    // Children read through DoGetValue, so each child sees this slot's current
                    // value at the moment it is used, not a snapshot.
                    case GenericReflection.TypeEn.Combined: return GetPersistableInfos(type, debug)
                        .Select(info => new GenericReflectionPropertyAccess(this, DoGetValue, info, debug) as IPropertyAccess);
                    default: return EvilEnumerable.Empty<IPropertyAccess>();
                }
            }
        }

        public IEnumerable<IPropertyAccess> NonInheritedChilds { get { return this.Childs; } }

        public IPropertyAccess Get(string id)
        {
            Type type = DynamicType;
            var selector = GenericReflection.Get(type);
            switch(selector.Type)
            {
                case GenericReflection.TypeEn.Simple: return null;
                case GenericReflection.TypeEn.List:
                {
                    // Item ids must be "Item" followed by an integer: "Item3" gives index 3, while
                    // "Item" or "ItemX" give null.
                    if (!id.StartsWith("Item"))
                        return null;
                    int index;
                    if (!int.TryParse(id.Substring("Item".Length), out index))
                        return null;
                    Type elemType = type.GetListType();
                    return elemType == null ? null : new GenericCollectionPropertyAccess(this, DoGetValue, elemType, id, index, debug);
                }
                case GenericReflection.TypeEn.Combined:
                {
                    MemberInfo info = type.GetFieldOrProperty(id, true, null);
                    return info == null ? null : new GenericReflectionPropertyAccess(this, DoGetValue, info, debug);
                }
                default: return null;
            }
        }

        /// <summary>
        /// The index counts children in the order that the selector's GetChilds returns them; with
        /// GenericReflectionCollection, Item0 pairs with 0, Item1 with 1, and so on.
        /// </summary>
        private IEnumerable<IPropertyAccess> GetChildsByList(GenericReflection.GenericType property)
        {
            var type = DynamicType;
            Type elemType = type.GetListType();
            if (elemType == null)
                yield break;
            int i = 0;
            foreach (var child in property.GetChilds(DoGetValue))
            {
                yield return new GenericCollectionPropertyAccess(this, DoGetValue, elemType, child.Id, i, debug);
                i++;
            }
        }

        public string Value
        {
            get
            {
                // A null value is shown as the declared type's default, and the declared Type, not
                // the runtime type, chooses between SimpleSerializer and the Factory block
                // serializer.
                object value = DoGetValue();
                if (value == null)
                    value = Type.GetDefaultValue();
                if (SimpleSerializer.HasSerializer(Type))
                    return SimpleSerializer.ToString(Type, value);
                else
                    return Factory.Instance(Type).SerializeBlock(value, null, false, new SerializationContext()).Value;
            }
            set
            {
                // Null resets the slot to its default. Any other text is parsed for the runtime
                // type (DynamicType), which can differ from the declared Type that the getter
                // uses.
                if (value == null)
                    Revert();
                else
                {
                    Type type = DynamicType;
                    if (SimpleSerializer.HasSerializer(type))
                        DoSetValue(SimpleSerializer.FromString(type, value));
                    else
                        DoSetValue(Factory.Instance(type).DeserializeBlock(Block.Simple(value), type.GetDefaultValue(), new SerializationContext()));
                }
            }
        }

        public override string ToString()
        {
            // For example, a slot Outline declared as Shape and holding a Circle prints
            // "reflection: Outline (Circle : Shape)"; when the two types match, only one name is
            // shown.
            return "reflection: " + Id + " (" + (Type != DynamicType ? DynamicType.Name + " : " + Type.Name : Type.Name) + ")";
        }

        public abstract void DoSetValue(object value);
        public abstract object DoGetValue();

        public IPropertyAccess AddChild()
        {
            // Only growable collections qualify: null values, arrays, types without an element
            // type, and types without Add(element) or a public Count property all give null.
            object instance = DoGetValue();
            if (instance == null)
                return null;
            if (instance is Array)
                return null;
            Type instanceType = instance.GetType();
            Type elemType = instanceType.GetListType();
            if (elemType == null)
                return null;
            MethodInfo addMethod = instanceType.GetMethod("Add", new Type[] { elemType });
            if (addMethod == null)
                return null;
            PropertyInfo countProp = instanceType.GetProperty("Count", BindingFlags.Public | BindingFlags.Instance);
            if (countProp == null)
                return null;
            // Appends the element type's default, then takes Count - 1 as the new index: a list of
            // 3 grows to 4 and the new child is Item3.
            addMethod.Invoke(instance, new object[] { elemType.GetDefaultValue() });
            int index = (int)countProp.GetValue(instance) - 1;
            // The child is bound to this collection object through the captured instance, not
            // through DoGetValue, so it keeps pointing at that object even if the slot is later
            // given another value.
            return new GenericCollectionPropertyAccess(this, () => instance, elemType, "Item" + index, index, debug);
        }

    }
}
