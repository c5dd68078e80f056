/*
 * Fires a script trigger when a monster drinks beer, passing the drinking entity on. One event on
 * the MonsterDrinkBeer type feeds every instance of this trigger, and each instance filters by its
 * owner field.
 */
using System.ComponentModel;

using Seltalia.Server;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Tutorial")]
    public class MonsterDrinksBeer : ScriptTrigger
    {
        // === Members ===

        [Constant, Persist] private OwnerEn owner;

        // === Methods ===

        // --- Constructor ---

        public MonsterDrinksBeer()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            // The event belongs to the MonsterDrinkBeer type, so drinks by all entities arrive
            // here.
            MonsterDrinkBeer.OnDrinkBeer.Register(OnDrinkBeer);
        }

        public override void DeInit()
        {
            MonsterDrinkBeer.OnDrinkBeer.Unregister(OnDrinkBeer);

            base.DeInit();
        }

        private void OnDrinkBeer(Entity entity)
        {
            // SinglePlayer means any owner. For example, with owner left at SinglePlayer, any
            // entity fires the trigger; with another owner value, only entities with that owner
            // fire it.
            if (owner == OwnerEn.SinglePlayer || entity.Owner == owner)
            {
                // The drinking entity becomes the triggering entity.
                var entityVariable = new TriggeringEntity(entity);
                DoTrigger(entityVariable);
            }
        }
    }
}
