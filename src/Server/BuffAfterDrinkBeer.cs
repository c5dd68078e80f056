/*
 * Buff part that, while applied to an entity with a MonsterDrinkBeer component, creates a new buff
 * from a configured template each time that component's after-drink event fires. Apply registers
 * the handler and UnApply unregisters it, so the two calls must stay paired.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class BuffAfterDrinkBeer : Buff.Part
    {
        [EvilRequireComponent(typeof (Buff))]
        [Persist][AllowNew(AssetFolder = "Assets/Templates/Misc/Buffs", AssetNameHint = "Buff")][AllowInplace()]
        EntityTemplate buffTemplate;

        ////////////////////////
        //IComponent interface//
        ////////////////////////
        public Entity Entity { get; private set; }

        public override void Apply(Entity e)
        {
            MonsterDrinkBeer monsterDrinkBeerCmp = e.Cmp<MonsterDrinkBeer>();
            if (monsterDrinkBeerCmp != null)
            {
           		monsterDrinkBeerCmp.OnAfterDrinkBeer.Register0(OnAfterDrinkBeer);
            }
            else if (Buff.WarnIfPartIsMissing) Warn("Cannot apply BuffAfterDrinkBeer since {0} lacks MonsterDrinkBeer component", e);
        }

        void OnAfterDrinkBeer()
        {
            // The new buff is created on this part's own Entity, not on the entity passed to
            // Apply.
            Buff.Create(Entity, buffTemplate);
        }
        
        public override void UnApply(Entity e)
        {
            MonsterDrinkBeer monsterDrinkBeerCmp = e.Cmp<MonsterDrinkBeer>();
            if (monsterDrinkBeerCmp != null)
            {
            	monsterDrinkBeerCmp.OnAfterDrinkBeer.Unregister(OnAfterDrinkBeer);
            }
        }
    }
}
