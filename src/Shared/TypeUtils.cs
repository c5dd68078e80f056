using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Seltalia.Shared
{
    /// <summary>
    /// The type tables behind saved type names. Game types (the game's assemblies) are stored by
    /// their short name when it is unique and by their full name otherwise; C# keywords stand for
    /// the built-in types.
    /// </summary>
    public static class TypeUtilsInitializer
    {
        public static readonly Dictionary<Type, string> builtIn = new Dictionary<Type, string>
        {
            { typeof(bool), "bool" }, { typeof(byte), "byte" }, { typeof(sbyte), "sbyte" }, { typeof(char), "char" },
            { typeof(short), "short" }, { typeof(ushort), "ushort" }, { typeof(int), "int" }, { typeof(uint), "uint" },
            { typeof(long), "long" }, { typeof(ulong), "ulong" }, { typeof(float), "float" }, { typeof(double), "double" },
            { typeof(decimal), "decimal" }, { typeof(string), "string" }, { typeof(object), "object" },
        };

        /// <summary>Game type to its stored name.</summary>
        public static Dictionary<Type, string> type2Name;
        /// <summary>Short and full names to the game types that carry them.</summary>
        public static Dictionary<string, List<Type>> name2Type;
        /// <summary>Every game type with its stored name.</summary>
        public static Dictionary<Type, string> allByName
        {
            get
            {
                if (type2Name == null)
                    InitTypeCache();
                return type2Name;
            }
        }

        private static readonly object sync = new object();

        public static void InitTypeCache()
        {
            lock (sync)
            {
                if (type2Name != null)
                    return;
                var byName = new Dictionary<string, List<Type>>();
                var all = new List<Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!assembly.GetName().Name.StartsWith("Assembly-CSharp"))
                        continue;
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var t in types)
                    {
                        all.Add(t);
                        AddName(byName, t.Name, t);
                        if (t.FullName != null && t.FullName != t.Name)
                            AddName(byName, t.FullName, t);
                    }
                }
                var names = new Dictionary<Type, string>();
                foreach (var t in all)
                    names[t] = byName[t.Name].Count == 1 ? t.Name : t.FullName;
                name2Type = byName;
                type2Name = names;
            }
        }

        private static void AddName(Dictionary<string, List<Type>> byName, string name, Type type)
        {
            List<Type> list;
            if (!byName.TryGetValue(name, out list))
                byName[name] = list = new List<Type>();
            list.Add(type);
        }
    }

    public static class TypeUtils
    {
        /// <summary>
        /// The type of a stored name (keyword, short or full game type name, or assembly-qualified
        /// name); null when there is none.
        /// </summary>
        public static Type Get(string name)
        {
            return Get(name, false);
        }

        public static Type Get(string name, bool ignoreCase)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (var kv in TypeUtilsInitializer.builtIn)
            {
                if (kv.Value == name)
                    return kv.Key;
            }
            if (TypeUtilsInitializer.name2Type == null)
                TypeUtilsInitializer.InitTypeCache();
            List<Type> types;
            if (TypeUtilsInitializer.name2Type.TryGetValue(name, out types) && types.Count > 0)
                return types[0];
            if (ignoreCase)
            {
                foreach (var kv in TypeUtilsInitializer.name2Type)
                {
                    if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase) && kv.Value.Count > 0)
                        return kv.Value[0];
                }
            }
            var type = Type.GetType(name, false, ignoreCase);
            if (type != null)
                return type;
            // full names of types outside the game's assemblies (UnityEngine.Animator, ...)
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(name, false, ignoreCase);
                if (type != null)
                    return type;
            }
            return null;
        }

        /// <summary>The name Get reads back.</summary>
        public static string GetStorage(this Type type)
        {
            string name;
            if (TypeUtilsInitializer.builtIn.TryGetValue(type, out name))
                return name;
            if (TypeUtilsInitializer.allByName.TryGetValue(type, out name))
                return name;
            return type.AssemblyQualifiedName;
        }

        /// <summary>For a remote stub (RemoteStubFor) the class it stands for, else the type itself.</summary>
        public static Type GetNonRemote(this Type type)
        {
            var stub = GetCustomAttribute<RemoteStubForAttribute>(type);
            if (stub == null)
                return type;
            return Get(stub.ClassName) ?? type;
        }

        /// <summary>The attribute declared on the member or type itself (base types are not searched), or null.</summary>
        public static T GetCustomAttribute<T>(ICustomAttributeProvider provider) where T : Attribute
        {
            var attributes = provider.GetCustomAttributes(typeof(T), false);
            return attributes.Length > 0 ? (T)attributes[0] : null;
        }

        public static T[] GetCustomAttributes<T>(ICustomAttributeProvider provider) where T : Attribute
        {
            return provider.GetCustomAttributes(typeof(T), false).Cast<T>().ToArray();
        }

        public static Attribute GetCustomAttribute(ICustomAttributeProvider provider, Type attributeType)
        {
            var attributes = provider.GetCustomAttributes(attributeType, false);
            return attributes.Length > 0 ? (Attribute)attributes[0] : null;
        }

        public static Attribute[] GetCustomAttributes(ICustomAttributeProvider provider)
        {
            return provider.GetCustomAttributes(false).Cast<Attribute>().ToArray();
        }

        public static Attribute[] GetCustomAttributes(ICustomAttributeProvider provider, Type attributeType)
        {
            return provider.GetCustomAttributes(attributeType, false).Cast<Attribute>().ToArray();
        }

        /// <summary>All game types that derive from or implement baseType (baseType excluded).</summary>
        public static IEnumerable<Type> AllSubTypes(Type baseType)
        {
            return TypeUtilsInitializer.allByName.Keys.Where(t => t != baseType && baseType.IsAssignableFrom(t));
        }
    }
}
