/*
 * Script action that keeps a buff's targets in step with one sector for one player's units. Each
 * unit that is outside and has its position inside the sector gains the buff, and every other unit
 * of that player loses it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Sectors")]
    public class GiveSectorBuff : ScriptActionImmediate
    {
        [Persist, Constant]
        OwnerEn player;

        [NoAllowNull, Persist, Constant]
        SectorVariable sector;

        [NoAllowNull, Constant, EvilRequireComponent(typeof(Buff)), Persist]
        EntityVariable buff;

        public override void Perform(ScriptActivity parent)
        {
            var units = World.CmpList<Unit>(player).ToArray();
            var actualSector = RegionSectors.GetSector(sector.GetValue(parent));
            var buffCmp = buff.GetValue(parent).Cmp<Buff>();
            for(int i = 0; i < units.Length; ++i)
            {
                // Both conditions must hold, so a unit whose region is not outside counts as out
                // of the sector even when its position lies within it.
                if(units[i].GetRegion().IsOutside && actualSector.IsPointInside(units[i].Entity.Cmp<Location>().Position))
                {
                    if(!buffCmp.HasTarget(units[i].Entity))
                    {
                        buffCmp.AddTarget(units[i].Entity);
                    }
                } 
                else 
                {
                    buffCmp.RemoveTarget(units[i].Entity);
                }
            }
        }
    }
}
