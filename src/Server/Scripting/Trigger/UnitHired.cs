/*
 * Fires a script trigger whenever a unit is created, filtered by owner, and passes the new unit
 * on. Any unit creation reported by the Unit type's Created event counts as a hire here.
 */
using System.ComponentModel;

using SeltaliaAsync;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitHired : ScriptTrigger
    {
        // === Members ===

        [Persist] private OwnerEn owner = OwnerEn.SinglePlayer;

        // === Methods ===

        // --- Constructor ---

        public UnitHired()
        {
        }

        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // Every created unit arrives through this event on the Unit type.
            Unit.Created.Register(OnUnitHired);
        }

        public override void DeInit()
        {
            Unit.Created.Unregister(OnUnitHired);
            base.DeInit();
        }

        private void OnUnitHired(Unit unit)
        {
            // The owner defaults to SinglePlayer, which accepts every created unit. For example,
            // setting another owner fires only for units whose entity has that owner.
            if (owner == OwnerEn.SinglePlayer || owner == unit.Entity.Owner)
            {
                // The new unit's entity becomes the triggering entity.
                var triggeredUnit = new TriggeringEntity(unit.Entity);
                DoTrigger(triggeredUnit);
            }
        }
    }
}
