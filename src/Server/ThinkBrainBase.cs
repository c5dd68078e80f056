/*
 * Base "think" brain that keeps a creature on its best-rated activity and runs its anger tests.
 * Perform picks the activity with the highest EffectivePriority and waits on it, with a thought
 * that stops it once a different activity rates higher. On creation a random delay of 0 to 1
 * seconds starts a one-second periodic anger test. It is skipped while the unit is
 * player-controlled, fighting, charmed or not owned by a human, and otherwise calls the subclass's
 * DoTestAnger.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [Hidden]
    public abstract class ThinkBrainBase : ActivityFightAware, IActivityPerform
    {
        #region Persisted Fields

        /// <summary>
        /// Persisted so the activity last chosen survives a load and HasBetterActivity can compare
        /// against it.
        /// </summary>
        [Hidden] [Persist] private MonsterActivity current;

        #endregion

        #region Nonpersistent Fields

        [NonSerialized] protected MonsterOnStrike angryBrain;

        #endregion

        protected MonsterActivity BestActivity
        {
            get
            {
                // Starts below any real priority; with a strict comparison, ties keep the first
                // activity in list order. No activities gives null.
                float max = float.MinValue;
                MonsterActivity best = null;
                foreach (var a in Entity.CmpList<MonsterActivity>())
                {
                    var effective = a.EffectivePriority;
                    if (effective > max)
                    {
                        max = effective;
                        best = a;
                    }
                }

                return best;
            }
        }

        public abstract void DoTestAnger(bool onlyDecrease);

        #region IComponent Implementations

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);

            if (isNewCreated)
            {
                // The random start delay spreads units' anger ticks over the first second, so they
                // do not all run on one frame.
                AI.Updater.AddTimedEvent(StartTestAnger, RandomUtil.NextFloat(0, 1));
            }

        }

        #endregion

        public override void OnPush()
        {
            base.OnPush();
            // Named thought that brainwashes this brain when triggered; CheckHasBetterActivity
            // fires it.
            hasBetterActivityThought = Thought.WhenTriggered("HasBetterActivity").DoBrainWash();
        }

        #region Thoughts

        [Hidden] [Persist] private Thought hasBetterActivityThought;

        public void CheckHasBetterActivity()
        {
            // Fires only while running and only if not already triggered, so repeated checks do
            // not stack.
            if (Running && HasBetterActivity()) hasBetterActivityThought.TriggerIfNotTriggered();
        }

        private bool HasBetterActivity()
        {
            // No switch is offered during a fight.
            if (Entity.Fight.Running) return false;
            return BestActivity != current;
        }

        #endregion

        public BrainInstruction Perform()
        {
            // An immobilized unit checks again every 0.2 seconds instead of starting an activity.
            if (Mover.Immobilized)
            {
                return Wait(.2f);
            }
            current = BestActivity;
            // Every 10 seconds the chosen activity is stopped if something else now rates higher,
            // which returns control here to choose again.
            current.Thought.Every(10).When(HasBetterActivity).Stop();

            return Wait(current);
        }

        #region Anger

        private void StartTestAnger(float timeLeft, Updater.TimedEvent timedEvent)
        {
            // From the first delayed start, anger is tested once per second.
            AI.Updater.AddPeriodicEvent(OnTestAnger, 1);
        }

        private void OnTestAnger(float timeLeft, Updater.TimedEvent timedEvent)
        {
            if (RtsControlledActivity.IsControlled(Entity)) return;

            FightActivity fight = Entity.Cmp<FightActivity>();
	        if (fight != null && fight.Running) return;

            if (!Entity.Owner.IsHuman()) return;

            // Charmed units get no anger test, so a demon does not kill one.
            if (Combat.IsCharmed(Entity)) return; // demon won't kill charmed units to avoid no charm on souldie
            DoTestAnger(false);
        }

        #endregion
    }
}
