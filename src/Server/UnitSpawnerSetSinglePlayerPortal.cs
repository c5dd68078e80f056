/*
 * Writes the configured portal into SinglePlayerPortal on each spawned unit that has a Mover;
 * other units are skipped.
 */
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(UnitSpawner))]
    public class UnitSpawnerSetSinglePlayerPortal : IComponent, IUnitSpawnerModifier, IValidatableObject
    {
        [PersistAttribute]
        [Description("If set, spawned units will use this to try to reach the SinglePlayer dungeon")]
        [AllowNull]
        Teleport singlePlayerPortal;

        public Entity Entity { get; private set; }

        public void OnSpawn(List<Entity> units, Entity raid)
        {
            foreach (var unit in units)
            {
                var mover = unit.Cmp<Mover>();
                if (mover != null)
                {
                    // A null portal is written too, which replaces any portal the unit already
                    // had.
                    mover.SinglePlayerPortal = singlePlayerPortal;
                }
            }
        }
    }
}
