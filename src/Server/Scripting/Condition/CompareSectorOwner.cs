/*
 * Condition that looks up a sector by the integer index held in a sector variable and compares its
 * owner with a set owner. equal=false inverts the result, so it is then true when the owners
 * differ.
 */
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Sectors")]
    public class CompareSectorOwner : ScriptCondition
    {
        [PersistAttribute, NoAllowNull]
        SectorVariable sector;

        [PersistAttribute]
        OwnerEn owner;

        [PersistAttribute]
        bool equal = true;


        public CompareSectorOwner () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            int value = this.sector.GetValue(variableContainer);
            return !equal ^ RegionSectors.GetSector(value).Owner == this.owner;
        }
    }
}
