/*
 * Extension method that gets a Unity component's name by passing its runtime type to the shared
 * lookup.
 */
using Seltalia.Shared;

namespace Seltalia.Client
{
    public static class ComponentUtilsClient
    {
        public static string GetComponentName(this UnityEngine.Component component)
        {
            return ComponentUtils.GetComponentName(component.GetType());
        }
    }
}
