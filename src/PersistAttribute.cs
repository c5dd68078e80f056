using System;

/// <summary>
/// Marks a field or property to be saved. Without NoDefaultPersist on the type, public fields are
/// saved anyway (see ReflectionHelpers.GetSafeFields and IsPersistable).
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct)]
public class PersistAttribute : Attribute
{
}

/// <summary>
/// Excludes a field, property or whole type from saving; wins over Persist.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
public class NoPersistAttribute : Attribute
{
}

/// <summary>
/// On a type: only fields carrying an explicit Persist are saved.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class NoDefaultPersistAttribute : Attribute
{
}

/// <summary>
/// Help text of a field or type, shown as the editor tooltip (GenericAccessExtensions.GetLabel).
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class DescriptionAttribute : Attribute
{
    public readonly string description;

    public DescriptionAttribute(string description)
    {
        this.description = description;
    }
}
