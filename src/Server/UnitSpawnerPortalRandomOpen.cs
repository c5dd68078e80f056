/*
 * Picks one teleport that leads from the outside world into the enemy player's home region and
 * assigns it as SinglePlayerPortal on every spawned unit that has a Mover. A candidate must be
 * usable by the spawns' owner, connected by enemy cost-field paths to the spawner on its own side
 * and to the enemy heart's attack spot on the target side, and not blacklisted. With no valid
 * enemy, no heart or no candidate, a failure is logged and the units are left untouched.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Makes the spaws use a random portal that lead from the outside world to the EnemyPlayer's dungeon.
    /// Only portals currently connected to the heart will be considered.
    /// Will only be used if the spawn's brain will tries to move the unit into the EnemyPlayer's dungeon, 
    /// e.g. by a AttackDungeonHeart activity
    /// </summary>
    [EvilRequireComponent(typeof(UnitSpawner))]
    [Description("Makes the spaws use a random portal that lead from the outside world to the EnemyPlayer's dungeon. Only portals currently connected to the heart will be considered. Will only be used if the spawn's brain will tries to move the unit into the EnemyPlayer's dungeon, e.g. by a AttackDungeonHeart activity")]
    public class UnitSpawnerPortalRandomOpen : Logging, IComponent, IUnitSpawnerModifier, IValidatableObject
    {
        [ExpectedSceneChanged]
        [Description("List of portals that are never allowed")]
        [PersistAttribute]
        public Teleport[] blacklist;

        public Entity Entity { get; private set; }

        public void OnSpawn(List<Entity> units, Entity raid)
        {
            if (units.Count == 0)
            {
                return;
            }
            var enemyPlayer = Entity.Cmp<UnitSpawner>().EnemyPlayer;
            if (enemyPlayer == OwnerEn.None)
            {
                Fail("UnitSpawnerPortalRandomOpen is used, but the EnemyPlayer is invalid.");
                return;
            }

            // The owner of the first unit stands for the whole group when teleport usability is
            // tested.
            var spawnsOwner = units[0].Owner;
            var enemyHomeRegion = Region.GetHomeRegion(enemyPlayer);
            // Only the first dungeon heart of the enemy is considered.
            var heart = World.CmpList<DungeonHeart>(enemyPlayer).FirstOrDefault();
            if (heart == null)
            {
                Fail("Enemy '{0}' doesn't have a dungeon heart", enemyPlayer);
                return;
            }
            var enemyDungeonHeartAttackSpot = heart.AttackSpot;
            // The query is lazy and runs once at ToArray, after the blacklist Except, which also
            // drops duplicate teleports.
            var possibleTeleporters = World.CmpList<Teleport>().Where(t => 
                    t.Target.GetRegion() == enemyHomeRegion
                    && t.GetRegion() == Region.GetOutsideRegion()
                    && t.IsUsableBy(spawnsOwner)
                    && FlowFieldManager.Instance.IsReachable(t.Entity.Region.CostFieldEnemy, t.Entity.Location.Position, Entity.Location.Position)
                    && FlowFieldManager.Instance.IsReachable(enemyHomeRegion.CostFieldEnemy, t.Target.Entity.Location.Position, enemyDungeonHeartAttackSpot)
                    );
            if (blacklist != null && blacklist.Length > 0)
            {
                possibleTeleporters = possibleTeleporters.Except(blacklist);
            }
            var teleports = possibleTeleporters.ToArray();
            if (teleports.Length == 0)
            {
                Fail("Not a single teleport objects can be used to get to our Enemy's dungeon");
                return;
            }
            // A single random portal is shared by all units in this spawn.
            var tp = RandomUtil.RandomItem(teleports);
            foreach (var unit in units)
            {
                var mover = unit.Cmp<Mover>();
                if (mover != null)
                {
                    mover.SinglePlayerPortal = tp;
                }
            }
        }
    }
}
