/*
 * Implements IServerAccess with no entities: both lookups and BeginCreate return null, All yields
 * nothing and EndCreate does nothing, so callers can run without a world.
 */
using Seltalia.Shared;
using Seltalia.Server;
using System.Collections.Generic;

namespace Seltalia.Shared
{
    public class DummyServerAccess : IServerAccess
    {
        public DummyServerAccess()
        {
        }

        public IEntityAccess Get(int entityId)
        {
            return null;
        }

        public IEntityAccess Get(IPropertyAccess property)
        {
            return null;
        }

        public IEnumerable<IEntityAccess> All
        {
            get
            {
                yield break;
            }
        }

        public IEntityAccess BeginCreate(string entityTemplate)
        {
            return null;
        }

        public void EndCreate(IEntityAccess entity)
        {
        }
    }
}
