/*
 * Fires its script when the configured selection group reports that its last unit died. The dead
 * unit's entity is passed as both the triggering entity and the victim entity, and the killing
 * Combat as the attacking entity.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("SelectionGroup")]
    public class LastUnitInSelectionGroupDied : ScriptTrigger
    {
        /// <summary>
        /// Marked non-null, and Init and DeInit dereference it without a check.
        /// </summary>
        [Persist, NoAllowNull]
        SelectionGroup selectionGroup;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            selectionGroup.LastUnitDied.Register(OnLastUnitDied);
        }

        public override void DeInit()
        {
            selectionGroup.LastUnitDied.Unregister(OnLastUnitDied);
            base.DeInit();
        }

        void OnLastUnitDied(Combat victim, Combat killer)
        {
            VictimEntity victimVariable = new VictimEntity(victim.Entity);
            TriggeringEntity trigEntity = new TriggeringEntity(victim.Entity);
            AttackingEntity attackEntity = new AttackingEntity(killer);
            this.DoTrigger(trigEntity, victimVariable, attackEntity);
        }
    }
}
