/*
 * Decides which fields and members take part in persistence, judged by their attributes and by
 * their member types. GetSafeFields filters a list of fields, and IsPersistable answers for a
 * single type or member. The member check also honours UnityEngine's SerializeField attribute when
 * that type can be loaded, caching the lookup in two static fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Seltalia.Shared;

public static class ReflectionHelpers
{
  private static Type unitySerializeFieldAttribute;
  private static bool unitySerializeFieldAttributeChecked;

  /// <summary>
  /// Take fields and remove those that must not be persisted (pointers, non-serialized and non-persisted fields).
  /// </summary>
  public static FieldInfo[] GetSafeFields(Type type, FieldInfo[] fields)
  {
    // On a type marked NoDefaultPersist, only fields that carry Persist are kept.
    bool useDefaultPersist = type.GetCustomAttribute<NoDefaultPersistAttribute>() == null;

    // The first pass only looks for a field to drop, so in the common case the given array is
    // returned without allocating; the second pass repeats the same tests to build the filtered
    // copy.
    bool recreateArray = false;
    foreach (FieldInfo field in fields)
    {
      if (field.FieldType.IsPointer || field.FieldType == typeof(IntPtr))
      {
        recreateArray = true;
        break;
      }

      if (field.GetCustomAttribute<NonSerializedAttribute>() != null)
      {
        recreateArray = true;
        break;
      }

      if (field.GetCustomAttribute<NoPersistAttribute>() != null)
      {
        recreateArray = true;
        break;
      }

      if (!useDefaultPersist && field.GetCustomAttribute<PersistAttribute>() == null)
      {
        recreateArray = true;
        break;
      }
    }

    if (!recreateArray)
    {
      return fields;
    }
    else
    {
      List<FieldInfo> newFields = new List<FieldInfo>();
      foreach (FieldInfo field in fields)
      {
        if (field.FieldType.IsPointer)
        {
          continue;
        }

        if (field.FieldType == typeof(IntPtr))
        {
          continue;
        }

        if (field.GetCustomAttribute<NonSerializedAttribute>() != null)
        {
          continue;
        }

        if (field.GetCustomAttribute<NoPersistAttribute>() != null)
        {
          continue;
        }

        if (!useDefaultPersist && field.GetCustomAttribute<PersistAttribute>() == null)
        {
          continue;
        }

        newFields.Add(field);
      }

      return newFields.ToArray();
    }
  }

  public static bool IsPersistable(this Type type)
  {
    if (type.GetCustomAttribute<NoPersistAttribute>() != null)
      return false;

    if (type.IsPointer || type == typeof(IntPtr))
      return false;

    return true;
  }

  /// <summary>
  /// Rules in order: a member is excluded by NoPersist, by NonSerialized or by an unpersistable
  /// member type, then included by Persist or by being a public field, and otherwise included only
  /// with SerializeField. Public properties without Persist are excluded.
  /// </summary>
  public static bool IsPersistable(this MemberInfo info)
  {
    if (info == null)
      return false;

    // Attributes are read without looking at inherited ones.
    if (info.GetCustomAttributes(typeof(NoPersistAttribute), false).Length > 0)
      return false;

    if (info.GetCustomAttributes(typeof(NonSerializedAttribute), false).Length > 0)
      return false;

    if (!ClassTools.GetMemberType(info).IsPersistable())
      return false;

    if (info.GetCustomAttributes(typeof(PersistAttribute), false).Length > 0)
    {
      return true;
    }

    if (info is FieldInfo && (info as FieldInfo).IsPublic)
    {
      return true;
    }

    // The type lookup runs once; a null result is cached too, so without UnityEngine the
    // SerializeField check is skipped.
    if (!unitySerializeFieldAttributeChecked)
    {
      unitySerializeFieldAttribute = Type.GetType("UnityEngine.SerializeField, UnityEngine");
      unitySerializeFieldAttributeChecked = true;
    }
    if (unitySerializeFieldAttribute != null)
    {
      if (info.GetCustomAttribute(unitySerializeFieldAttribute) != null)
      {
        return true;
      }
    }

    return false;
  }
}
