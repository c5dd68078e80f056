/*
 * Script action that resolves a sector variable to the actual region sector and sets that sector's
 * owner. A sector that cannot be resolved is silently ignored.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Sectors")]
    public class SetSectorOwner : ScriptActionImmediate
    {
        [Persist, NoAllowNull]
        SectorVariable sector;

        [Persist]
        OwnerEn owner;

        public override void Perform(ScriptActivity parent)
        {
            var sectorValue = sector.GetValue(parent);
            var actualSector = RegionSectors.GetSector(sectorValue);
            if (actualSector != null)
            {
                actualSector.Owner = owner;
            }
        }
    }
}
