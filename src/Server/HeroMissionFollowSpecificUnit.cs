/*
 * Lets a hero raid follow one unit chosen by type. The target is found lazily: the first unit in
 * the world whose type matches and that has a location. It is cached and kept until it stops being
 * valid, then searched again.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    [Description("Selects a random unit based on unit type, and has the raid follow it.")]
    public class HeroMissionFollowSpecificUnit : HeroMission
    {
        [Persist]
        private string unitType;

        [Persist]
        [AllowNull]
        [Hidden]
        private Entity target;

        [Persist]
        public float DistanceToTarget = 2;

        public Entity GetTarget()
        {
            // Searches only when there is no valid cached target; if no unit matches, the stored
            // target stays as it was.
            if (!target.IsValid())
            {
                foreach(var unitTypeComponent in World.CmpList<UnitType>())
                {
                    if (unitTypeComponent.HasType(unitType) && unitTypeComponent.Entity.Location != null)
                    {
                        // The first match in list order is taken, so picking a target is not
                        // random.
                        target = unitTypeComponent.Entity;
                        break;
                    }
                }
            }

            return target;
        }
    }
}
