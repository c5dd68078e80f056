/*
 * Fires its script when any skill whose entity's template IsA the configured skill template raises
 * the configured skill event. The skill's master is passed as the triggering entity and the event
 * data's target as the victim.
 */
using System.ComponentModel;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitUsedSkill : ScriptTrigger
    {
        [Persist, NoAllowNull, EvilRequireComponent(typeof(Skill))]
        EntityTemplate skill;

        /// <summary>
        /// Defaults to the Effect event, and other events of a matching skill are ignored.
        /// </summary>
        [Persist]
        SkillEvent @event = SkillEvent.Effect;

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);

            Skill.OnGlobalSkillEvent.Register(OnGlobalSkillEvent);
        }

        public override void DeInit()
        {
            base.DeInit();
            Skill.OnGlobalSkillEvent.Unregister(OnGlobalSkillEvent);
        }

        private void OnGlobalSkillEvent(Skill skill, SkillEvent ev, Skill.SkillData data)
        {
            if (skill.Entity.Template.IsA(this.skill) && ev == @event)
            {
                VictimEntity victim = new VictimEntity(data.Target);
                TriggeringEntity trigger = new TriggeringEntity(skill.Master);
                DoTrigger(trigger, victim);
            }
        }
    }
}
