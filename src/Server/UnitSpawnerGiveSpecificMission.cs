/*
 * Gives spawned hero raids a configured mission by copying the mission template's components onto
 * the raid entity and pointing its HeroMission at the spawner's enemy player. Each spawned unit is
 * also given a HeroRaidActivity. A null mission or a null raid leaves everything unchanged.
 */
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(UnitSpawner))]
    public class UnitSpawnerGiveSpecificMission : IComponent, IUnitSpawnerModifier, IValidatableObject
    {
        [Description("Mission to give to all spawned hero raids")]
        [EvilRequireComponent(typeof(HeroMission))]
        [NoAllowAbstract]
        [AllowInplace(typeof(EntityTemplate))]
        [AllowNull]
        [PersistAttribute]
        EntityTemplate mission;

        public Entity Entity { get; private set; }

        public void OnSpawn(List<Entity> units, Entity raid)
        {
            if (mission == null)
            {
                return;
            }
            var enemyPlayer = Entity.Cmp<UnitSpawner>().EnemyPlayer;
            SetMission(units, raid, mission, enemyPlayer);
        }

        public static void SetMission(List<Entity> units, Entity raid, EntityTemplate mission, OwnerEn enemyPlayer)
        {
            if (raid == null)
            {
                return;
            }
            var context = new SerializationContext();
            // Components already on the raid are overwritten in place by template.Apply, and
            // missing ones are added first; one SerializationContext is shared across all of them.
            foreach (var template in mission.CmpList())
            {
                IComponent c = raid.Cmp(template.ComponentType);
                if (c == null)
                {
                    c = raid.Add(template.ComponentType);
                }
                template.Apply(c, context);
            }
            var heroMission = raid.Cmp<HeroMission>();
            if (heroMission != null)
            {
                // Set after the template is applied, so this value wins over whatever the mission
                // template carried.
                heroMission.EnemyPlayer = enemyPlayer;
            }
            foreach (var u in units)
            {
                u.CmpOrAdd<HeroRaidActivity>();
            }
        }
    }
}
