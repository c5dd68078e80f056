/*
 * Writes an entity reference as its id between tildes and reads it back. While the application is
 * playing, the id is resolved through a new ServerAccess; otherwise it goes through
 * DungeonInitializer's template access.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
    public class EntityAccessSimpleSerializer : ISimpleSerializer<IEntityAccess>
    {
        public string ToSimpleString(IEntityAccess value)
        {
            return "~" + value.EntityId + "~";
        }

        public IEntityAccess FromSimpleString(string value)
        {
            // Example: "~42~" yields entity 42, while a missing tilde, a non-numeric body or "~0~"
            // gives null.
            if (string.IsNullOrEmpty(value) || value[0] != '~' || value[value.Length - 1] != '~')
                return null;
            
            int entityId;
            if (!int.TryParse(value.Substring(1, value.Length - 2), out entityId) || entityId == 0)
                return null;

            if (Application.isPlaying)
            {
                var sa = new ServerAccess();
                return sa.Get(entityId);
            }

            return DungeonInitializer.ServerAccessToTemplates.Get(entityId);
        }
    }
}
