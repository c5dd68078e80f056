using System;
using System.Globalization;

namespace Seltalia.Shared
{
    /// <summary>
    /// Lookups on a template's property tree, as used by the server components' inspector callbacks.
    /// </summary>
    public static class ChildAccessExtensions
    {
        /// <summary>
        /// The component a property belongs to: the nearest IComponentAccess up its parent chain.
        /// </summary>
        public static IComponentAccess GetComponent(this IChildAccess self)
        {
            for (IChildAccess c = self; c != null; c = c.Parent)
            {
                var component = c as IComponentAccess;
                if (component != null)
                    return component;
            }
            return null;
        }

        /// <summary>
        /// The value of the child property with the given id, converted from its text.
        /// </summary>
        public static T GetValue<T>(this IChildAccess self, string id)
        {
            IPropertyAccess property = self.Get(id);
            if (property == null || string.IsNullOrEmpty(property.Value))
                return default(T);
            return (T)Convert.ChangeType(property.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        public static void SetValue<T>(this IChildAccess self, string id, T value)
        {
            self.Get(id).Value = Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
