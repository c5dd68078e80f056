/*
 * Walks the boss between points whose entities come from a global script list, one point per
 * fight. Each fight start schedules a timer. After `fightTimeUntilMoveOn` seconds it triggers a
 * thought that leaves all fights and advances the point index, wrapping to 0 at the end. Perform
 * moves the boss with ShadowMover while it is more than 5 away from the current point, and
 * otherwise returns BrainDead. During a move, ShadowMover runs a move skill and stops the
 * FightActivity from starting fights, undoing both on pop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{

    /// <summary>
    /// Brain for the undead general boss. It allows him to move a little around in ranged combat.
    /// </summary>
    public class UndeadGeneralBossBrain : ActivityFightAware, IActivityPerform, IActivityPriorized, IBrainStartActivity
    {
        /// <summary>
        /// Persisted, so the boss resumes at the same point after a load; it wraps back to 0 in
        /// GoToNextIndex.
        /// </summary>
        [Persist, Hidden]
        int currentFightIndex;

        [Persist, GlobalScriptVariable(Type = typeof(List<Entity>))]
        public string fightPointsVariable;

        [Persist,Description("Seconds from start of fight until the general walks to the next fight point.")]
        float fightTimeUntilMoveOn = 10;

        [Persist, Hidden]
        Thought goToNextIndex;

        [Persist, Hidden]
        List<Location> path;

        public int ActivityPriority
        {
            get { return 135; }
        }

        public override void OnPush()
        {
            base.OnPush();
            // Each push registers the handler; OnPop unregisters it.
            Fight.FightStart.Register(OnSomeonStartFight);

            goToNextIndex = Thought.WhenTriggered("GoToNextIndex").Do(GoToNextIndex);

            var list = World.Cmp<Seltalia.Server.Scripting.ScriptManager>().GetValue<List<Entity>>(fightPointsVariable);
            // Rebuilt on every push; list entries without a location are dropped, and a missing
            // list leaves path null.
            path = list?.Select(e => e.Location).Where(e => e != null).ToList();
        }

        public BrainInstruction Perform()
        {
            if (path == null || path.Count == 0)
            {
                Logging.Fail(this, "Misconfigured brain, path is empty or null");
                return BrainDead();
            }
            var pos = path[currentFightIndex].Position;
            // Farther than 5 starts a move, and within 5 the boss counts as arrived.
            if (pos.Distance(Entity.Location.Position) > 5)
            {
                // Adds ShadowMover on first use and waits on it with the target position as its
                // data.
                return Wait(Entity.CmpOrAdd<ShadowMover>(), pos, Seltalia.Shared.BrainAbortAction.Abort);
            }

            return BrainDead();
        }

        public override void OnPop()
        {
            base.OnPop();
            // Cancels a pending advance, so the timer cannot fire after the brain is popped.
            AI.Updater.RemoveEvent(OnGoToNextIndex);
            Fight.FightStart.Unregister(OnSomeonStartFight);
        }


        void OnSomeonStartFight()
        {
            // A fight starting at time 20 triggers the advance at time 30 with the default of 10.
            AI.Updater.AddTimedEvent(OnGoToNextIndex, fightTimeUntilMoveOn);
        }

        void OnGoToNextIndex(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            goToNextIndex.Trigger();
        }

        BrainInstruction GoToNextIndex()
        {
            if (path == null)
                return BrainDead();

            // Leaving combat first lets the boss walk to the next point instead of fighting where
            // he stands.
            Entity.Combat.LeaveFightWithEveryone();
            currentFightIndex++;
            // With 3 points, index 2 becomes 3, which wraps to 0.
            if (currentFightIndex >= path.Count)
                currentFightIndex = 0;

            return Wait();
        }

      
    }

    [Hidden]
    public class ShadowMover : ActivityData<Pos>, IActivityPerformAll
    {
        [Persist, EvilRequireComponent(typeof(Skill)), OwnChild]
        EntityTemplate moveSkill;

        public override void OnPush()
        {
            base.OnPush();
            // The skill child is looked up by template on both push and pop, so nothing is cached
            // between them.
            var skill = Entity.Child<Skill>(moveSkill);
            if (skill != null)
            {
                skill.StartSkill(Skill.SkillData.FromMyself(), false);
            }

            if (Entity.Has<FightActivity>())
            {
                // Fights cannot start while the move runs; OnPop sets this back to true.
                Entity.Cmp<FightActivity>().AllowToStartFight = false;
            }

        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            yield return Move(Data);
        }

        public override void OnPop()
        {
            base.OnPop();
            var skill = Entity.Child<Skill>(moveSkill);
            if(skill!=null)
            {
                skill.StopSkill();
            }

            if (Entity.Has<FightActivity>())
            {
                Entity.Cmp<FightActivity>().AllowToStartFight = true;
            }

        }
    }
}
