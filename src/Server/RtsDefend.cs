/*
 * Keeps a unit guarding the spot it stood on when the activity was pushed. Every two seconds
 * PerformAll walks back if the unit drifted, then tries the auto-cast skills in order and casts at
 * most one per cycle. The autoCasts list is built once at creation from skills that allow
 * auto-casting. Hold immobilizes the unit through a counter that the setter, OnPush and OnPop
 * increment and decrement in step.
 */
using Seltalia.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Server
{
    //--------------------------------------------------------------------------
    public class RtsDefend : ActivityFightAwareMoveWhenHit, IActivityPerformAll
    {
        /// <summary>
        /// Per-skill cache built in OnEndCreate; filter holds only those filters flagged
        /// RestrictsAutoCast.
        /// </summary>
        private struct AutoCastEntry
        {
            public Skill skill;
            public ISkillAiTargetSelection targetSelection;
            public SkillAiCastFilterBase[] filter;
        }
        [NonSerialized] private List<AutoCastEntry> autoCasts = new List<AutoCastEntry>();
        [Persist, Hidden] private Pos defendPosition;
        [Synch, Persist, Hidden] private bool holded;

        //----------------------------------------------------------------------
        public bool Hold
        {
            get { return holded; }
            set
            {
                // Returning on an unchanged value keeps repeated sets from changing the
                // Immobilized counter twice.
                if (holded == value)
                    return;
                ServerUtils.Set(this, 13605, ref holded, value);
                // While not running only the flag changes; OnPush applies it later.
                if (Running)
                    Mover.Immobilized.IncDec(value, this);
            }
        }

        //----------------------------------------------------------------------
        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            var skillmaster = Entity.Cmp<SkillMaster>();
            if (skillmaster == null)
                return;
            foreach (var skill in skillmaster.Skills)
            {
                if (!skill.AllowAutoCast)
                    continue;
                autoCasts.Add(new AutoCastEntry()
                {
                    skill = skill,
                    targetSelection = skill.Entity.Cmp<ISkillAiTargetSelection>(),
                    filter = skill.Entity.CmpList<SkillAiCastFilterBase>().Where(f => f.RestrictsAutoCast).ToArray()
                });
            }
        }

        //----------------------------------------------------------------------
        public override void OnPush()
        {
            base.OnPush();
            defendPosition = Entity.Location.Position;
            Entity.ServerAnimation.AllowIdleAnimation = true;
            Entity.Brain.AddStunHandler(this);
            if (holded)
                Mover.Immobilized.Increment(this);
        }

        //----------------------------------------------------------------------
        public IEnumerable<BrainInstruction> PerformAll()
        {
            while (true)
            {
                yield return Wait(2f);
                // Squared distance over 16 means more than 4 units away. An offset of (3, 3) gives
                // 18, so the unit walks back.
                if (defendPosition.DistanceSq(Entity.Location.Position) > 16)
                    yield return Move(defendPosition);

                foreach (var p in autoCasts)
                {
                    if (!p.skill.IsAutoCast)
                        continue;

                    Skill.SkillData data = null;
                    // Self-target skills aim at the unit itself, and others ask the target
                    // selection using the current fight target. With neither, data stays null, and
                    // the skill is skipped below.
                    if (p.skill.Entity.Has<SkillTargetSelf>())
                        data = Skill.SkillData.FromTarget(Entity);
                    else if (p.targetSelection != null)
                        data = p.targetSelection.FindBestData(Entity.Fight.Target);

                    bool shouldCast = true;
                    // Filters receive data even when it is null; any single refusal skips the
                    // skill.
                    foreach (var filter in p.filter)
                    {
                        if (!filter.ShouldCast(data))
                        {
                            shouldCast = false;
                            break;
                        }
                    }
                    if (shouldCast)
                    {
                        if (data != null)
                        {
                            if (p.skill.CouldPerform(data).IsNull)
                            {
                                // After one cast, break leaves the skill loop, so the next cycle
                                // begins again with the two-second wait.
                                yield return Wait(p.skill, data, BrainAbortAction.Abort);
                                break;
                            }
                        }
                    }
                }
            }
        }

        //----------------------------------------------------------------------
        public override void OnPop()
        {
            base.OnPop();
            Entity.ServerAnimation.AllowIdleAnimation = false;
            Entity.Brain.RemoveStunHandler(this);
            // Clearing the flag on pop pairs this decrement with the increment from OnPush or the
            // setter, and the next push starts unheld.
            if (holded)
            {
                holded = false;
                Mover.Immobilized.Decrement(this);
            }
        }

    }
}
