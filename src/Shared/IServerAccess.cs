/*
 * Server entity lookup by id or by property, a listing of all entities, and two-step creation from
 * a template name.
 */
using System.Collections.Generic;

namespace Seltalia.Shared {
    public interface IServerAccess {
        IEntityAccess Get(int entityId);
        IEntityAccess Get(IPropertyAccess property);
        
        IEnumerable<IEntityAccess> All {get;}

        IEntityAccess BeginCreate(string entityTemplate);
        void EndCreate(IEntityAccess entity);
    }
}
