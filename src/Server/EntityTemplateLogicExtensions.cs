/*
 * Lets component types declare, through an attribute, an access type and an implementing class.
 * GetTemplateLogic scans a template's components, and for each one whose attribute's access type
 * is assignable to T, it creates an instance of the implementation and pairs it with that entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class EntityTemplateLogicAttribute : Attribute
    {
        public Type AccessType;
        public Type ImplementationType;

        public EntityTemplateLogicAttribute(Type accessType, Type implementationType)
        {
            // The implementation must be assignable to the access type, so the cast to T below
            // succeeds whenever T accepts the access type.
            LoggingBase<IComponent>.Assert(accessType.IsAssignableFrom(implementationType));
            AccessType = accessType;
            ImplementationType = implementationType;
        }
    }

    public static class EntityTemplateLogicExtensions
    {
        public static IEnumerable<Pair<T, IComponentTemplate>> GetTemplateLogic<T>(this EntityTemplate template)
        {
            foreach (var entry in template.CmpList())
            {
                var compType = entry.ComponentType;
                var elAttrib = compType.GetCustomAttributeInHierarchy<EntityTemplateLogicAttribute>();
                if (elAttrib != null && typeof(T).IsAssignableFrom(elAttrib.AccessType))
                    yield return Pair.Create((T)Activator.CreateInstance(elAttrib.ImplementationType), entry);
            }
        }
    }
}
