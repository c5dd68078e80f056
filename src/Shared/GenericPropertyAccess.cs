using System;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Shared
{
    /// <summary>
    /// Property access backed by reflection on a field or property of the instance returned by
    /// getParentInstance. The parent is fetched again on every get and set, so a replaced parent
    /// object is picked up.
    /// </summary>
    public class GenericReflectionPropertyAccess : GenericPropertyAccessBase
    {
        internal MemberInfo info;
        internal Func<object> getParentInstance;

        public GenericReflectionPropertyAccess(IChildAccess parent, Func<object> getParentInstance, MemberInfo info, bool debug) : base(parent, debug)
        {
            this.getParentInstance = getParentInstance;
            this.info = info;
        }

        public override string Id
        {
            get { return ClassTools.GetPropertyName(info); }
        }

        public override Type Type
        {
            get { return ClassTools.GetMemberType(info); }
        }

        Attribute[] attributesCache;

        public override IEnumerable<Attribute> Attributes
        {
            get
            {
                // Attributes are computed once per access object. The member's own attributes come
                // first, then those declared on its type.
                if (attributesCache == null)
                {
                    // In play mode a property's attributes are read from the member found again by
                    // name on the declaring type, so both lookups must resolve to the same member
                    // name.
                    if (Application.isPlaying && info is PropertyInfo)
                    {
                        attributesCache = ListUtils.Concat(TypeUtils.GetCustomAttributes(ClassTools.GetFieldOrProperty(info.DeclaringType, ClassTools.GetPropertyName(info), false, null)),
                                                           TypeUtils.GetCustomAttributes(Type)).ToArray();
                    }
                    else
                        attributesCache = ListUtils.Concat(TypeUtils.GetCustomAttributes(info), TypeUtils.GetCustomAttributes(Type)).ToArray();
                }

                return attributesCache;
            }
        }

        public override void DoSetValue(object value)
        {
            var parent = getParentInstance();
            // A missing parent makes the set a silent no-op rather than an error.
            if (parent == null)
                return;
            ClassTools.SetValue(info, parent, value);
            // Unity objects are marked dirty so the editor saves and redraws the change.
            if (parent is UnityEngine.Object)
                UnityEditor.EditorUtility.SetDirty((UnityEngine.Object)parent);

            // Network sync only applies to fields carrying SynchAttribute on a component while a
            // server instance exists. Properties never reach this branch.
            if (info is FieldInfo &&
                Seltalia.Server.NOMServer.Instance != null && TypeUtils.GetCustomAttribute<Seltalia.Server.SynchAttribute>(info) != null && parent is Seltalia.Server.IComponent)
            {
                Seltalia.Server.Entity e = (parent as Seltalia.Server.IComponent).Entity;
                // Entity id 0 is skipped, so entities without an assigned id send nothing.
                if (e != null && e.Id != 0)
                {
                    // The sync index is looked up by convention: a nested type of Synch named
                    // after the declaring class, holding a public static field named after the
                    // member. If either is missing, nothing is sent.
                    Type synchType = typeof(Synch).GetNestedType(info.DeclaringType.Name);
                    if (synchType != null)
                    {
                        FieldInfo field = synchType.GetField(ClassTools.GetPropertyName(info), BindingFlags.Public | BindingFlags.Static);
#if UNITY_EDITOR
                        // NOMServer has this method in editor builds only.
                        if (field != null)
                            Seltalia.Server.NOMServer.Instance._EditorSetDirtyGeneric(e.Id, (ushort)field.GetValue(null), value, ClassTools.GetMemberType(info));
#endif
                    }
                }
            }
        }

        public override object DoGetValue()
        {
            var parent = getParentInstance();
            if (parent == null)
                return null;
            return ClassTools.GetValue(info, parent);
        }
    }

    /// <summary>
    /// Access to one element of an array or indexed collection at a fixed index. The collection is
    /// fetched again on every call.
    /// </summary>
    public class GenericCollectionPropertyAccess : GenericPropertyAccessBase
    {
        private string _id;
        private Type _type;
        private int index;

        public GenericCollectionPropertyAccess(IChildAccess parent, Func<object> getCollectionInstance, Type type, string id, int index, bool debug) : base(parent, debug)
        {
            this._id = id;
            this._type = type;
            this.index = index;
            this.getCollectionInstance = getCollectionInstance;
        }

        public override string Id
        {
            get { return _id; }
        }

        public override Type Type
        {
            get { return _type; }
        }

        private Func<object> getCollectionInstance;

        public override void DoSetValue(object value)
        {
            var collection = getCollectionInstance();
            if (collection == null)
                return;
            if (collection is Array)
            {
                Array col = (Array)collection;
                // Indices at or past the end are ignored, so a set on a shrunk collection does
                // nothing instead of throwing.
                if (col.Length <= index)
                    return;
                col.SetValue(value, index);
            }
            else
            {
                // Non-array collections are used through their Count and indexer by reflection, so
                // any type exposing get_Count and set_Item works without a shared interface.
                MethodInfo method = collection.GetType().GetMethod("get_Count", BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                    return;
                int count = (int)method.Invoke(collection, null);
                if (count <= index)
                    return;
                MethodInfo setter = collection.GetType().GetMethod("set_Item", BindingFlags.Public | BindingFlags.Instance);
                if (setter == null)
                    return;
                setter.Invoke(collection, new object[] { index, value });
            }
        }

        public override object DoGetValue()
        {
            var collection = getCollectionInstance();
            if (collection == null)
                return null;
            if (collection is Array)
            {
                Array col = (Array)collection;
                if (col.Length <= index)
                    return null;
                return col.GetValue(index);
            }
            else
            {
                MethodInfo method = collection.GetType().GetMethod("get_Count", BindingFlags.Public | BindingFlags.Instance);
                if (method == null)
                    return null;
                int count = (int)method.Invoke(collection, null);
                if (count <= index)
                    return null;
                MethodInfo getter = collection.GetType().GetMethod("get_Item", new Type[] { typeof(int) });
                // Without an int indexer the element is reached by enumerating index+1 times. For
                // example, index 2 calls MoveNext three times and returns the third item.
                if (getter == null)
                {
                    var enumerator = ((System.Collections.IEnumerable)collection).GetEnumerator();
                    for (int i = 0; i <= index; i++)
                    {
                        enumerator.MoveNext();
                    }
                    return enumerator.Current;
                }
                return getter.Invoke(collection, new object[] { index });
            }
        }

        public override bool Remove()
        {
            var collection = getCollectionInstance();
            // Arrays cannot shrink, so removal is refused and the pending edit is reverted.
            if (collection == null || collection is Array)
            {
                Revert();
                return false;
            }
            MethodInfo method = collection.GetType().GetMethod("RemoveAt", new Type[] { typeof(int) });
            if (method == null)
            {
                Revert();
                return false;
            }
            method.Invoke(collection, new object[] { index });
            return true;
        }
    }

    /// <summary>
    /// Access to one entry of a set. The entry value is held locally because sets have no index to
    /// read it back by.
    /// </summary>
    public class GenericSetPropertyAccess : GenericPropertyAccessBase
    {
        private string _id;
        private Type _type;
        private object value;

        public GenericSetPropertyAccess(IChildAccess parent, Func<object> getCollectionInstance, Type type, string id,
                                        object value, bool debug) : base(parent, debug)
        {
            this._id = id;
            this._type = type;
            this.value = value;
            this.getCollectionInstance = getCollectionInstance;
        }

        public override string Id
        {
            get { return _id; }
        }

        public override Type Type
        {
            get { return _type; }
        }

        private Func<object> getCollectionInstance;
        private MethodInfo addMethod;
        private MethodInfo removeMethod;

        public override void DoSetValue(object value)
        {
            var collection = getCollectionInstance();
            if (collection == null)
                return;
            if (addMethod == null)
                addMethod = collection.GetType().GetMethod("Add", BindingFlags.Public | BindingFlags.Instance);
            if (addMethod == null)
                return;
            // Add must return bool, as HashSet.Add does. A false result means the new value is
            // already present, so the old entry is kept.
            bool success = (bool)addMethod.Invoke(collection, new[] { value });
            if (!success)
                return;
            // The old entry is removed only after the new one was added, so a rejected value never
            // leaves the set missing an entry.
            TryRemove();
            this.value = value;
        }

        public override object DoGetValue()
        {
            return value;
        }

        public override bool Remove()
        {
            if (TryRemove())
                return true;
            // Maybe some sets do not allow remove, will revert to original setvalue and then we will have a problem.
            // until we find such a collection, we can't be sure
            Revert();
            return false;
        }

        private bool TryRemove()
        {
            var collection = getCollectionInstance();
            if (collection == null)
                return false;
            if (removeMethod == null)
                removeMethod = collection.GetType().GetMethod("Remove", BindingFlags.Public | BindingFlags.Instance);
            if (removeMethod == null)
                return false;
            // Any result from Remove is ignored. Success only means a Remove method was found and
            // called.
            removeMethod.Invoke(collection, new[] { value });
            return true;
        }
    }
}
