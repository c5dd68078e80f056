/*
 * Makes a boss immune while any entity in a script-held follower list is alive, and vulnerable
 * once all of them are dead. A once-per-second timer compares buff state with follower state. When
 * all followers die, it destroys the buff and opens a vulnerable window of `vulnerableTime`
 * seconds. When a follower is alive again, it re-creates the buff. A once-per-second thought,
 * added on push, casts the child "Revive" skill only after that window has passed, while there is
 * no buff and every follower is dead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Generic brain activity for boss fights that have followers coming to help him, like the demigod boss. It will revive his followers
    /// when they are all dead and grant a buff that makes him immune as long as someone of his followers is alive
    /// </summary>
    public class DemigodBossFightActivity : FightActivity
    {
        [Persist, GlobalScriptVariable(Type = typeof(List<Entity>))]
        string followersList;

        /// <summary>
        /// Game time at which the vulnerable window closes; revive is held back until AI.Time
        /// passes it.
        /// </summary>
        [Persist, Hidden]
        float vulnerableEndsAt;

		[EvilRequireComponent(typeof(Buff))]
        [Persist]
        EntityTemplate immuneBuffTemplate;

        [Persist, Hidden]
        Buff immuneBuff;

		[Persist]
		float vulnerableTime = 10;

        /// <summary>
        /// Not serialized, so it is looked up again by name after a load.
        /// </summary>
        [NonSerialized]
        Skill reviveSkill;

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            if (isNewCreated)
                AI.Updater.AddPeriodicEvent(CheckBuffs, 1);
        }

        public override void OnPush()
        {
            base.OnPush();
            Thought.Every(1).When(ShouldReviveFollowers).Do(ReviveFollowers);
        }

        /// <summary>
        /// Two-way sync: buff and all-dead means drop the buff, while no buff and someone alive
        /// means add it. The other two combinations already match and are left alone.
        /// </summary>
        void CheckBuffs(float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
        {
            var hasBuff = immuneBuff.IsValid();
            var shouldNotHaveBuff = IsEveryoneDead();

            if (hasBuff && shouldNotHaveBuff)
                BecomeVulnerable();

            if (!hasBuff && !shouldNotHaveBuff)
                BecomeImmune();
        }

        bool ShouldReviveFollowers()
        {
            // With vulnerableTime 10 and followers dying at time 100, no revive happens before
            // time 110.
            if (AI.Time <= vulnerableEndsAt)
                return false;

            if (immuneBuff.IsValid())
                return false;

            if (!IsEveryoneDead())
                return false;

            return true;
        }

        BrainInstruction ReviveFollowers()
        {
            if (!reviveSkill.IsValid())
                reviveSkill = Entity.Child<Skill>("Revive");

            if (reviveSkill.IsValid())
                return Wait(reviveSkill, Skill.SkillData.FromMyself(), Seltalia.Shared.BrainAbortAction.Abort);

            return null;
        }

        void BecomeImmune()
        {
            if (immuneBuff.IsValid())
                World.Destroy(immuneBuff);

            // Without a template no buff is created, so CheckBuffs calls this again every tick
            // while a follower lives.
            if (immuneBuffTemplate != null)
                immuneBuff = Buff.Create(Entity, immuneBuffTemplate);
        }

        void BecomeVulnerable()
        {
            if (immuneBuff.IsValid())
                World.Destroy(immuneBuff);

            // Starts the window during which revive is blocked.
            vulnerableEndsAt = AI.Time + vulnerableTime;
        }
        
        bool IsEveryoneDead()
        {
            var list = GetList();
            // An empty list counts as everyone dead, because Any finds no living entity.
            return list == null || !list.Any(Combat.IsAlive);
        }

        IEnumerable<Entity> GetList()
        {
            var sc = World.Cmp<Seltalia.Server.Scripting.ScriptManager>();
            if (sc == null)
                return EvilEnumerable.Empty<Entity>();
            // A missing ScriptManager or a null list becomes an empty sequence rather than null.
            return (IEnumerable<Entity>)sc.GetValue<List<Entity>>(followersList) ?? EvilEnumerable.Empty<Entity>();
        }
    }
}
