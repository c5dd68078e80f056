/*
 * Adds mana to a player's SpellManager on a repeating timer, every `interval` seconds. The timer
 * is registered only when the entity is newly created. On each tick, an optional global script
 * boolean can switch generation off. The recipient is either the configured owner or the entity's
 * own owner. The amount is capped to the recipient's free capacity, added at the entity's
 * position, and shown as a floating mana number when it is positive.
 */
using System;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class ConstantlyGenerateMana : IComponent, IComponentCreationCallback, IValidatableObject
    {
        public Entity Entity { get; private set; }

        /// <summary>
        /// Name of a global boolean script variable; when set and false, the timer still fires but
        /// grants nothing.
        /// </summary>
        [GlobalScriptVariable(Type=typeof(Boolean)),Persist] string activeVariable;

        [Persist, Constant, Description("Owner that gains the mana. If set to Invalid, this Entity's owner will get it.")]
        OwnerEn ownerThatGetsTheMana;
        [Persist, Constant]
        float interval = 1f;
        [Persist] 
        float amount = 10;

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                AI.Updater.AddPeriodicEvent(OnGenerateMana, interval);
            }
        }

        /// <summary>
        /// Periodic callback. Returning early skips only this tick, and the timer keeps running.
        /// </summary>
        void OnGenerateMana(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            if (!String.IsNullOrEmpty(activeVariable) && !World.Cmp<Seltalia.Server.Scripting.ScriptManager>().GetValue<bool>(activeVariable))
            {
                return;
            }
            float manaAmount = amount;
            OwnerEn theguywhogetsthemana;
            if (ownerThatGetsTheMana == OwnerEn.Invalid)
            {
                theguywhogetsthemana = Entity.Owner;
            }
            else
            {
                theguywhogetsthemana = ownerThatGetsTheMana;
            }
            var instance = ManagerComponentHelper.GetInstance<SpellManager>(theguywhogetsthemana);
            if (instance != null)
            {
                // Caps the grant to free capacity: capacity 100, current 95, amount 10 gives
                // min(10, 5) = 5.
                manaAmount = Math.Min(amount, instance.Capacity - instance.Current);
                instance.AddOrCreateLootGlobal(manaAmount, Entity.Location.Position);
            }
            // The popup uses the capped value, so a full pool shows no number.
            if (manaAmount > 0)
            {
                RPopup.FloatingNumberOn(Entity, manaAmount, FloatingNumber.Mana);
            }

        }
    }
}
