using System;
using System.Collections.Generic;
using Enumerable = System.Linq.Enumerable;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Cast check: the home region of the caster's owner always passes. Elsewhere the tile must be
    /// revealed, outside, and in a sector owned by the caster or by a member of the same alliance.
    /// </summary>
    public class SkillTargetOnlyOwnedSectorAndHomeRegionAndNonCloaked
        : SkillComponent, ISkillCouldPerform, ISkillHasLoca {
        static System.Collections.Generic.IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c) {
            yield return SkillLocaEffect.GetEntry(SkillLocaPrio.Range, Loca.ui_overlay_spell_castable_title, Loca.ui_overlay_spell_castable_overworld_title, SkillLocaTypeEn.Nothing);
        }

        public LocaContext CouldPerform(Skill.SkillData data) {
            Region currRegion = Region.GetRegion(data.Position);
            if (currRegion == null) {
                return Loca.casterror_only_owned_area;
            }

            // only attack cloaked tiles if they are revealed already, means digged
            if (currRegion.TileManager != null && currRegion.TileManager.CloakedTileField != null) {
                // A cloaked tile that isn't dug yet is refused before the home-region check, so
                // even the home region needs revealed tiles.
                if (!currRegion.TileManager.CloakedTileField.IsDigged(data.Position.ToTile())) {
                    return Loca.casterror_only_owned_area;
                }
            }

            Region targetRegionHomeRegion = Region.GetHomeRegion(Skill.Master.Owner);
            if (targetRegionHomeRegion == currRegion) {
                // is always ok
                return Loca.Null;
            }

            // Any region that isn't the home region and isn't outside is refused here, so sectors
            // are only looked up for outside regions.
            if (!currRegion.IsOutside) {
                // non-owned dungeons are blocked
                return Loca.casterror_only_owned_area;
            }

            Sector target = RegionSectors.GetSector(data.Position);
            if (target == null) {
                // target is not a sector-tile
                return Loca.casterror_only_owned_area;
            }

            if (target.Owner == Skill.Master.Owner) {
                return Loca.Null;
            }

            // if the sectors and our captain are in the same alliance ...
            AllianceEn enemyAlliance = PlayerStats.GetAlliance(target.Owner);
            AllianceEn ownAlliance = PlayerStats.GetAlliance(Skill.Master.Owner);
            // AllianceEn.None never matches, so two players with no alliance aren't treated as
            // allies.
            if (enemyAlliance == AllianceEn.None || enemyAlliance != ownAlliance) {
                // and sector is not owned by him, not allowed to cast
                return Loca.casterror_only_owned_area;
            }

            return Loca.Null;
        }
    }
}
