/*
 * Keeps a skill running permanently. After master initialization it tries to start the skill on
 * the next frame and then periodically, skipping while the skill already runs or the master is
 * dead.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Updater;

namespace Seltalia.Server
{
    public class SkillPermanentActive : SkillAutoStartComponent, IComponentSynch
    {
        public override void OnMasterInitialized()
        {
            var owner = Skill.Master;
            if (owner.Combat == null || owner.Combat.Alive)
                AI.Updater.AddNextFrame(StartSkill);

            // The periodic event lets the skill be tried again after it stops, such as once the
            // master lives again.
            AI.Updater.AddPeriodicEvent(StartSkill, 2);
        }

        private void StartSkill(float timeleft, TimedEvent timedEvent)
        {
            if (!Skill.Master.IsValid())
            {
                timedEvent.Interval = 0; // stop
                return;
            }

            if (Skill.Running)
                return;

            if (!Combat.IsAlive(Skill.Master))
                return;

            Skill.SkillData target = GetSkillData();

            if (Skill.CouldPerform(target).Valid)
                return;

            Skill.ExecuteWithData(target, false, false);
        }

        public override void OnStartPreparing()
        {
            // Binds the skill's Thought to the master's Combat.Died event with Stop.
            if (Skill.Master.Combat != null)
                Skill.Thought.WhenEvent<Combat.DiedFn, Combat, Combat>(Skill.Master.Combat.Died).Stop();
        }

        public override BrainInstruction OnEffect()
        {
            return Skill.BrainDead();
        }
    }
}
