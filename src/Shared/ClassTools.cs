using System.Reflection;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Seltalia.Shared;
using Seltalia.Shared.Patching;

public static class ClassTools
{
    public static IEnumerable<MemberInfo> GetAllFieldsAndProperties(Type type)
    {
        return GetAllFieldsAndProperties(type, true, true);
    }

    public const BindingFlags AllFieldFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    public static readonly Type[] AutoStopAtTheseBaseClasses = new Type[]
    {
            typeof(UnityEngine.MonoBehaviour),
            typeof(UnityEngine.ScriptableObject),
    };

    static Dictionary<Type, object> defaultInstances = new Dictionary<Type, object>();

    public static IEnumerable<MemberInfo> GetAllFieldsAndProperties(Type type, bool needsGetter, bool needsSetter)
    {
        var already = new HashSet<string>();

        while(type != null)
        {
            if (AutoStopAtTheseBaseClasses.Contains(type))
                yield break;
            foreach (var prop in type.GetProperties(AllFieldFlags))
            {
                if (needsGetter && !prop.CanRead)
                    continue;
                if (needsSetter && !prop.CanWrite)
                    continue;
                if (prop.GetIndexParameters().Length > 0)
                    continue;
                if (already.Contains(prop.Name))
                    continue;
                yield return prop;
                already.Add(prop.Name);
            }
            foreach (var field in type.GetFields(AllFieldFlags))
            {
                if (field.Name.Contains("BackingField"))
                    continue; // On MonoBehaviours "rotation", returns backing field and is unserializable. Use transform.rotation;
                if (already.Contains(field.Name))
                    continue;
                yield return field;
                already.Add(field.Name);
            }

            type = type.BaseType;
        }
    }

    #if !NETFX_CORE || UNITY
    public static IEnumerable<MethodInfo> GetAllMethods(Type type)
    {
        while(type != null)
        {
            if (AutoStopAtTheseBaseClasses.Contains(type))
                yield break;
            var already = new HashSet<string>();
            foreach (var method in type.GetMethods(AllFieldFlags))
            {
                if (already.Contains(method.GetPropertyName()))
                    continue;
                yield return method;
            }

            type = type.BaseType;
        }
    }
    #endif
    public static IEnumerable<MemberInfo> GetAllFields(this Type type)
    {
        while(type != null)
        {
            if (AutoStopAtTheseBaseClasses.Contains(type))
                yield break;
            var already = new HashSet<string>();
            foreach (var field in type.GetFields(AllFieldFlags))
            {
                if (field.Name.EndsWith(">k__BackingField") && field.Name.StartsWith("<"))
                {
                    string propName = field.Name.Substring(1).Substring(0, field.Name.IndexOf('>') - 1);
                    var prop = type.GetProperty(propName, AllFieldFlags);
                    if(prop != null)
                        yield return prop;
                }
                else
                {
                    if(already.Contains(field.GetPropertyName()))
                        continue;
                    yield return field;
                }
            }

            type = type.BaseType;
        }
    }
    public static bool IsGenericTypeAssignableFrom(this Type genericTypeDefinition, Type type)
    {
        if (type == null || type == typeof(object))
            return false;
        if (type.IsGenericType && genericTypeDefinition.IsAssignableFrom(type.GetGenericTypeDefinition()))
            return true;
        return IsGenericTypeAssignableFrom(genericTypeDefinition, type.BaseType);
    }
    public static bool ImplementsInterface(this Type type, Type i)
    {
        var interfaces = type.GetInterfaces();
        if (i.IsGenericTypeDefinition)
        {
            foreach (var t in interfaces)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == i)
                    return true;
            }
        }
        else
        {
            foreach (var t in interfaces)
            {
                if (t == i)
                    return true;
            }
        }
        return false;
    }
	
	public static bool HasGenericParent(this Type actualType, Type genericParent)
    {
        if (genericParent.IsGenericType)
            genericParent = genericParent.GetGenericTypeDefinition();
        while (actualType != null)
        {
            if (actualType.IsGenericType)
                actualType = actualType.GetGenericTypeDefinition();
            if (actualType == genericParent)
                return true;
            actualType = actualType.BaseType;
        }
        return false;
    }

    public static object GetDefaultValue(this Type type)
    {
        if (type.IsValueType)
            return Activator.CreateInstance(type);
        else
            return null;
    }

    /// <summary>
    /// Gets the value of a member defined inside target
    /// </summary>
    /// <param name='target'>
    /// Target.
    /// </param>
    /// <description>
    /// Allows the value of the member info to be read.
    /// </description>
    public static object GetValue(this MemberInfo info, object target)
    {
        if (info is FieldInfo)
            return (info as FieldInfo).GetValue(target);
        if (info is PropertyInfo)
            return (info as PropertyInfo).GetValue(target, null);
        throw new Exception(string.Format("{0} of type {1} is not a valid MemberInfo to extract a value from", info.Name, info.GetType().Name));
    }


    /// <summary>
    /// Set the value of a member defined inside target
    /// </summary>
    /// <param name='target'>
    /// Target.
    /// </param>
    /// <description>
    /// Allows the value of the member info to be set.
    /// </description>
    public static void SetValue(this MemberInfo info, object target, object value)
    {
        if (info is FieldInfo)
        {
            (info as FieldInfo).SetValue(target, value);
            return;
        }
        if (info is PropertyInfo)
        {
            (info as PropertyInfo).SetValue(target, value, null);
            return;
        }
        throw new Exception(string.Format("{0} of type {1} is not a valid MemberInfo to set a value to", info.Name, info.GetType().Name));
    }

    public static Type GetMemberType(this MemberInfo info)
    {
        if (info is FieldInfo)
            return (info as FieldInfo).FieldType;
        if (info is PropertyInfo)
            return (info as PropertyInfo).PropertyType;
        throw new Exception(string.Format("{0} of type {1} is not a valid MemberInfo to extract a type from", info.Name, info.GetType().Name));
    }

    public static string GetPropertyName(this MemberInfo member)
    {
        return GetPropertyName(member.Name);
    }
    public static string GetPropertyName(string memberName)
    {
        // turn _name into Name
        if (memberName[0] == '_')
            memberName = memberName.Substring(1);
        if (char.IsLower(memberName[0]))
            memberName = char.ToUpper(memberName[0]) + memberName.Substring(1);
        return string.Intern(memberName);
    }

    public static MemberInfo GetPropertyOrField(this Type target, string memberName)
    {
        if (target == null || string.IsNullOrEmpty(memberName))
            return null;
        foreach (var prop in target.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            if (prop.GetPropertyName() == memberName)
                return prop;
        }
        foreach (var field in target.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            if (field.GetPropertyName() == memberName)
                return field;
        }
        if (target.BaseType != null && target.BaseType != typeof(object))
            return GetPropertyOrField(target.BaseType, memberName);
        return null;
    }

    public static MemberInfo GetFieldOrProperty(this Type target, string memberName, bool seachInParent = false, Type needsCustomAttribute = null)
    {
        if (target == null || string.IsNullOrEmpty(memberName))
            return null;
        var flags = AllFieldFlags;
        bool startsUpper = char.IsUpper(memberName[0]);
        string lowerName = char.ToLower(memberName[0]) + memberName.Substring(1);

        MemberInfo member = target.GetField(memberName, flags);
        if (HasRequiredAttribute(member, needsCustomAttribute))
            return member;
        if (startsUpper)
        {
            member = target.GetField(lowerName, flags);
            if (HasRequiredAttribute(member, needsCustomAttribute))
                return member;
        }
        if (!memberName.StartsWith("_"))
        {
            member = target.GetField("_" + memberName, flags);
            if (HasRequiredAttribute(member, needsCustomAttribute))
                return member;
            if (startsUpper)
            {
                member = target.GetField("_" + lowerName, flags);
                if (HasRequiredAttribute(member, needsCustomAttribute))
                    return member;
            }
        }
        member = target.GetProperty(memberName, flags);
        if (HasRequiredAttribute(member, needsCustomAttribute))
            return member;
        if (startsUpper)
        {
            member = target.GetProperty(lowerName, flags);
            if (HasRequiredAttribute(member, needsCustomAttribute))
                return member;
        }
        if (seachInParent && target.BaseType != null && target.BaseType != typeof(object))
            return GetFieldOrProperty(target.BaseType, memberName, seachInParent, needsCustomAttribute);
        return null;
    }

    static bool HasRequiredAttribute(MemberInfo member, Type attributeType)
    {
        return member != null && (attributeType == null || TypeUtils.GetCustomAttribute(member, attributeType) != null);
    }

    public static Func<T> GetCreateFunction<T>()
    {
        Type type = typeof(T);
        foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (method.Name == "Create" && method.GetParameters().Length == 0 && type.IsAssignableFrom(method.ReturnType))
                return (Func<T>) Delegate.CreateDelegate(typeof(Func<T>), method);
        }
        var constructor = type.GetConstructor(new Type[0]);
        if (constructor != null)
        {
            var creator = typeof(ClassTools).GetMethod("CreateByConstructor", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            creator = creator.MakeGenericMethod(new Type[] { type });
            return (Func<T>) Delegate.CreateDelegate(typeof(Func<T>), creator);
        }
        return new Func<T>(CreateUninitialized<T>);
    }

    static T CreateByConstructor<T>() where T : new()
    {
        return new T();
    }

    public static object ForceCreateInstance(Type type)
    {
        if (type == null)
            return null;
        if (type.IsValueType)
            return Activator.CreateInstance(type);
        var constructor = type.GetConstructor(new Type[0]);
        if (constructor != null)
            return constructor.Invoke(new object[0]);
        return FormatterServices.GetUninitializedObject(type);
    }

    public static object GetDefaultInstance(Type type)
    {
        object instance;
        if (!defaultInstances.TryGetValue(type, out instance))
            defaultInstances[type] = instance = ForceCreateInstance(type);
        return instance;
    }

    public static Type GetListType(this Type type)
    {
        if (type == null)
            return null;
        if (type.IsArray)
            return type.GetElementType();
        Type[] args = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
        if (args.Length == 1)
        {
            if (typeof(ICollection<>).MakeGenericType(args).IsAssignableFrom(type))
                return args[0];
            if (typeof(Queue<>).MakeGenericType(args).IsAssignableFrom(type))
                return args[0];
            return null;
        }
        if (args.Length == 2 && typeof(Dictionary<,>) == type.GetGenericTypeDefinition())
            return typeof(KeyValuePair<,>).MakeGenericType(args);
        if (typeof(System.Collections.ICollection).IsAssignableFrom(type))
            return typeof(object);
        return null;
    }

    static T CreateUninitialized<T>()
    {
        if (typeof(T).IsAbstract || typeof(T).IsInterface)
        {
            LoggingBase<int>.Fail("Trying to instantiate abstract type {0}", new object[] { typeof(T) });
            return default(T);
        }
        return (T) FormatterServices.GetUninitializedObject(typeof(T));
    }
}

namespace Seltalia.Shared
{
    public class CloneByAssignmentChecker
    {
        HashSet<Type> checking;

        static Dictionary<Type, bool> cache = new Dictionary<Type, bool>();

        public bool Check(Type type)
        {
            bool result;
            if(cache.TryGetValue(type, out result))
                return result;

            checking = new HashSet<Type>();
            var r = CanCloneByAssignment(type);
            var cachedResult = r == Result.Yes;

            cache[type] = cachedResult;
            return cachedResult;
        }

        private Result CanCloneByAssignment(Type type)
        {
            if (checking.Contains(type))
                return Result.DontKnow;
            checking.Add(type);
            if (typeof(MemberInfo).IsAssignableFrom(type))
                return Result.Yes;

            if (TypeUtils.GetCustomAttribute<NoAliasingAttribute>(type) != null)
                return Result.Yes;
            foreach(var face in type.GetInterfaces())
            {
                if (TypeUtils.GetCustomAttribute<NoAliasingAttribute>(face) != null)
                    return Result.Yes;
            }
            var untouchables = new[] { typeof(Type), typeof(string) };
            if (untouchables.Contains(type))
                return Result.Yes;
            if (typeof(Type).IsAssignableFrom(type))
                return Result.Yes;
            if (type.IsValueType)
            {
                foreach (FieldInfo field in type.GetFields(ClassTools.AllFieldFlags))
                {
                    if (checking == null)
                        checking = new HashSet<Type>();
                    Result subChecker = CanCloneByAssignment(field.FieldType);
                    if (subChecker == Result.No)
                        return Result.No;
                }
                return Result.Yes;
            }
            return Result.No;
        }

        enum Result
        {
            DontKnow,
            Yes,
            No,
        }
    }
	public static class ComponentUtils
	{
		
		
		static Dictionary<Type, MemberInfo[]> persistableMembersCache = new Dictionary<Type, MemberInfo[]>();
		
		public static string GetComponentName(this Type componentType)
		{
		    return componentType.Name;
		}
		public static IEnumerable<MemberInfo> GetPersistableMembers(this Type type)
		{
		    MemberInfo[] results;
		    if(!persistableMembersCache.TryGetValue(type, out results))
		    {
		        persistableMembersCache.Add(type, results=DoGetPersistableMembers(type).ToArray());
		    }
		    return results;
		}
		static IEnumerable<MemberInfo> DoGetPersistableMembers(Type type)
		{
			if(!type.IsPersistable())
				return EvilEnumerable.Empty<MemberInfo>();
			return ClassTools.GetAllFields(type).Where(f=>f.IsPersistable());
		}
	}

}
