/*
 * Cast check on the target position. The position must lie in a region, and that region must be
 * the home region of the master's owner. Every failure gives the same only-home-region error.
 */
using Seltalia.Shared;
using System.Collections.Generic;

namespace Seltalia.Server
{
    public class SkillTargetOnlyHomeRegion : SkillComponent, ISkillCouldPerform, ISkillHasLoca
    {
        [Persist]
        bool onlyWalkable = false;

        static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
        {
            yield return SkillLocaEffect.GetEntry(SkillLocaPrio.Range, Loca.ui_overlay_spell_castable_title, Loca.ui_overlay_spell_castable_dungeon_title, SkillLocaTypeEn.Nothing);
        }

        public LocaContext CouldPerform(Skill.SkillData data)
        {
            Region region = Region.GetRegion(data.Position);
            if (region == null)
                return Loca.casterror_only_home_region;
            Region homeRegion = Region.GetHomeRegion(Skill.Master.Owner);
            if (homeRegion != region)
                return Loca.casterror_only_home_region;
            // With onlyWalkable set, the position must also pass Entity.IsWalkable; otherwise
            // walkability is not checked.
            if(onlyWalkable && !Entity.IsWalkable(data.Position, true))
                return Loca.casterror_only_home_region;
            return Loca.Null;
        }
    }
}
