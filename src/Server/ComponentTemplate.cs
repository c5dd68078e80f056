/*
 * Captures a component's persistable member values as defaults and copies them onto other
 * components. Construction clones each persistable member through Factory so the template keeps
 * its own copies, and Apply clones again on the way out. Default values are found by property name
 * with a linear scan. The extension methods reach a component's template through its entity's
 * EntityTemplate and add type-checked default lookups.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
  [System.Diagnostics.DebuggerDisplay("Template {componentType.Name}")]
  public class ComponentTemplate : IComponentTemplate
  {
    private ComponentTemplate(IComponent instance, SerializationContext context)
    {
      componentType = instance.GetType();
      template = instance.Entity.Template;
      // Keys are MemberInfo objects, so the lookups below compare GetPropertyName rather than the
      // dictionary key itself.
      foreach (var member in instance.GetType().GetPersistableMembers())
        properties.Add(member, Factory.Clone(ClassTools.GetValue(member, instance), context));
    }

    System.Type IComponentTemplate.ComponentType { get {return componentType;} }
    object IComponentTemplate.GetDefaultValue(string propertyName)
    {
      foreach (var kvp in properties)
        if (kvp.Key.GetPropertyName() == propertyName)
          return kvp.Value;
      return null;
    }
    void IComponentTemplate.Apply(IComponent component, SerializationContext context)
    {
      foreach (var kvp in properties)
        ClassTools.SetValue(kvp.Key, component, Factory.Clone(kvp.Value, context));
    }

    EntityTemplate IComponentTemplate.Template {get {return template;}}

    public static IComponentTemplate Create(IComponent component, SerializationContext context)
    {
      return new ComponentTemplate(component, context);
    }

    public T GetDefaultValue<T>(string propertyName)
    {
      foreach (var kvp in properties)
        if (kvp.Key.GetPropertyName() == propertyName)
        {
          // A stored value of another type, or a null value, gives default(T) instead of a cast
          // failure; the scan stops at the first name match.
          if (kvp.Value is T)
            return (T)kvp.Value;
          else
            return default(T);
        }
      return default(T);
    }

    public void ApplySaveGame(IComponent component, SerializationContext context)
    {
      LoggingBase<IComponent>.Fail("NotImplemented");
    }

    private System.Type componentType;
    private EntityTemplate template;
    private Dictionary<MemberInfo, object> properties = new Dictionary<MemberInfo, object>();
  }


  public static class ComponentUtilsServer
  {
    public static IComponentTemplate GetTemplate(this IComponent component)
    {
      // A component with no entity, or an entity with no template, has no template.
      if (component == null || component.Entity == null) return null;
      var tmpl = component.Entity.Template;
      if (tmpl == null) return null;
      return tmpl.Cmp(component.GetType());
    }

    public static string GetComponentName(this IComponent componentType)
    {
      return ComponentUtils.GetComponentName(componentType.GetType());
    }

    public static T GetDefaultValue<T>(this IComponentTemplate template, string propertyName)
    {
      if (template == null) return default(T);
      // Concrete templates use the typed lookup, while other implementations go through the
      // object-returning interface method with the same type check.
      if (template is ComponentTemplate)
        return ((ComponentTemplate)template).GetDefaultValue<T>(propertyName);
      else
      {
        object obj = template.GetDefaultValue(propertyName);
        if (obj is T)
          return (T)obj;
        return default(T);
      }
    }
  }

}
