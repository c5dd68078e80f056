/*
 * Cast check on the target position, for outside areas only. The position's region must exist,
 * must not be the owner's home region, and must be outside. The sector there must belong to the
 * master's owner, or to a player in the same alliance. Every failure gives the same
 * only-owned-area error.
 */
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
    public class SkillTargetOnlyOwnedSector : SkillComponent, ISkillCouldPerform, ISkillHasLoca
    {
        static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
        {
            yield return SkillLocaEffect.GetEntry(SkillLocaPrio.Range, Loca.ui_overlay_spell_castable_title, Loca.ui_overlay_spell_castable_only_overworld_title, SkillLocaTypeEn.Nothing);
        }

        public LocaContext CouldPerform(Skill.SkillData data)
        {
            Region region = Region.GetRegion(data.Position);
            if (region == null)
                return Loca.casterror_only_owned_area;
            Region homeRegion = Region.GetHomeRegion(Skill.Master.Owner);
            if (homeRegion == region)
                return Loca.casterror_only_owned_area;
            if (!region.IsOutside)
                return Loca.casterror_only_owned_area;
            Sector sector = RegionSectors.GetSector(data.Position);
            if (sector == null)
                return Loca.casterror_only_owned_area;
            if (sector.Owner == Skill.Master.Owner)
            {
                return Loca.Null;
            }
            else
            {
                AllianceEn alliance = PlayerStats.GetAlliance(sector.Owner);
                AllianceEn ourAlliance = PlayerStats.GetAlliance(Skill.Master.Owner);
                // Alliance None never matches, so two players who are both in None are rejected
                // even though their values are equal.
                if (alliance == AllianceEn.None || alliance != ourAlliance)
                    return Loca.casterror_only_owned_area;
            }
            return Loca.Null;
        }
    }
}
