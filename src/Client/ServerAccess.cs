/*
 * Gives editing code access to entities of the running World: lookup by id or by a "~id~"
 * reference string, listing, and two-step creation from a named template. The static Persisted and
 * Debug properties choose an access depending on whether the application is playing.
 */
using Seltalia.Shared;
using System.Linq;
using Seltalia.Server;
using System.Collections.Generic;

namespace Seltalia.Client
{
    public class ServerAccess : IServerAccess
    {
#pragma warning disable 0429
        bool debug = false;

        public ServerAccess()
        {
        }

        /// <summary>
        /// Uses the live world in play mode; otherwise it uses the template access held by
        /// DungeonInitializer.
        /// </summary>
        public static IServerAccess Persisted
        {
            get
            {
                if (UnityEngine.Application.isPlaying)
                    return new ServerAccess() as IServerAccess;
                else
                    return DungeonInitializer.ServerAccessToTemplates;
            }
        }

        /// <summary>
        /// The debug instance makes wrapped entities use the debug member filter; outside play mode
        /// this property returns null.
        /// </summary>
        public static IServerAccess Debug
        {
            get
            {
                return UnityEngine.Application.isPlaying ? new ServerAccess(){ debug = true} : null;
            }
        }

        public IEntityAccess Get(int entityId)
        {
            if (World.Instance == null)
                return null;
            Entity e = World.Get(entityId);
            return e == null ? null : new EntityAccessReflection(e, debug);
        }

        public IEntityAccess Get(IPropertyAccess property)
        {
            return Get(ParseEntityId(property));
        }

        /// <summary>
        /// Accepts only a number between tildes: "~42~" gives 42 and "~-5~" gives -5, while null,
        /// "~~" (too short), "42" (no tildes) or "~x~" (not a number) give 0.
        /// </summary>
        public static int ParseEntityId(IPropertyAccess property)
        {
            if (property == null) return 0;
            string value = property.Value;
            if (string.IsNullOrEmpty(value) || value.Length < 3) return 0;
            if (value[0] != '~' || value[value.Length - 1] != '~') return 0;
            int entityId;
            if (!int.TryParse(value.Substring(1, value.Length - 2), out entityId)) return 0;
            return entityId;
        }

        public IEnumerable<IEntityAccess> All
        {
            get
            {
                return World.All.Select(e => new EntityAccessReflection(e) as IEntityAccess);
            }
        }

        /// <summary>
        /// Pass the object that BeginCreate returns to EndCreate. BeginCreate returns null for an
        /// unknown template name, and EndCreate ignores anything that is not an
        /// EntityAccessReflection.
        /// </summary>
        public IEntityAccess BeginCreate(string entityTemplate)
        {
            EntityTemplate template = EntityFactory.Instance.GetEntityTemplate(entityTemplate);
            if (template == null) return null;
            return new EntityAccessReflection(World.BeginCreate(template));
        }

        public void EndCreate(IEntityAccess entity)
        {
            EntityAccessReflection reflectionEntity = entity as EntityAccessReflection;
            if (reflectionEntity == null) return;
            World.EndCreate(reflectionEntity.entity);
        }
    }
}
