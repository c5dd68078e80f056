/*
 * Blocks casting unless at least one unit of the configured type stands within range of the cast
 * position.
 */
using Enumerable=System.Linq.Enumerable;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Skill cannot be cast when no specific unit type is near by.
	/// </summary>
	public class SkillOnlyWhenNearUnitType : SkillComponent, ISkillCouldPerform
	{
        [Persist]
        [UnitType]
        string unitType;

        [Persist]
        float range;

        #region ISkillCouldPerform impl
        /// <summary>
        /// Returns LocaContext.Null at the first unit of the type within range of data.Position and
        /// skips units without a Location. Example: with a range of 5, a unit 3 away allows the
        /// cast. With no match it returns the invalid-target error.
        /// </summary>
        public LocaContext CouldPerform(Skill.SkillData data)
        {
            Pos position = data.Position;
            foreach (var unit in World.CmpList<UnitType>())
            {
                if (!unit.HasType(unitType)) continue;

                Location location = unit.Entity.Location;
                if (location == null) continue;

                if (!location.Position.InRange(position, range))
                {
                    continue;
                }

                return LocaContext.Null;
            }

            return Loca.casterror_invalid_target;
        }
        #endregion
	}
}
