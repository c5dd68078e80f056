/*
 * Condition testing whether an entity's Location position lies inside a region, or outside it when
 * inside is false. An entity without a Location yields false in both modes.
 */
using System.ComponentModel;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Common")]
    public class IsInsideRegion : ScriptCondition
    {
        [PersistAttribute, NoAllowNull]
        EntityVariable entity;

        [PersistAttribute, NoAllowNull]
        Region region;

        [PersistAttribute]
        bool inside = true;

        public IsInsideRegion () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            Location location = this.entity.GetCmp<Location>(variableContainer);
            return location != null && (!this.inside ^ this.region.IsInRegion(location.Position));
        }
    }
}
