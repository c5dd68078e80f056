using Seltalia.Server;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Server
{
    /// <summary>
    /// Keeps track of the buffs on its entity: buffs waiting for the entity to be created,
    /// buffs currently applied and buffs suppressed by a stronger buff of the same category
    /// or by a resistance.
    /// </summary>
    [AutoAddComponent(typeof(RBuffManagerClient))]
    public class BuffManager : IMonsterUpgraded, IComponent, IComponentCreationCallback
    {
        /// <summary>
        /// Holds buffs that are yet to be applied
        /// </summary>
        [Hidden]
        [Persist]
        List<Buff> pendingBuffs = new List<Buff>();

        /// <summary>
        /// All current buffs applied to the target (who has this manager)
        /// </summary>
        [Hidden]
        [Synch]
        [Persist]
        List<Buff> appliedBuffs = new List<Buff>();

        /// <summary>
        /// Unapplied buffs, that will be applied after one of the applied buff will end
        /// </summary>
        [Persist]
        [Synch]
        [Hidden]
        List<Buff> suppressedBuffs = new List<Buff>();

        /// <summary>
        /// Represents skill part categories e.g. slowing, stunning but not their values.
        /// If a buff would try to apply a category part that's in the list below then it cancels the effect.
        /// For example: buff A would slow the player then buff B with stun would be canceled
        /// </summary>
        [Buffable]
        [Persist]
        List<BuffPartCategoriesEn> skillResistances = new List<BuffPartCategoriesEn>();

        public delegate void ResistanceChangedFn(BuffPartCategoriesEn resistance, bool added, Entity sender);

        public Entity Entity { get; private set; }

        //for the debuff UI (e.g. when hero is diseased)
        public IEnumerable<Buff> CurrentAppliedBuffs { get { return appliedBuffs; } }

        /// <summary>
        /// Called when something changes with our resistance either we gain or lose one
        /// </summary>
        public EventRegistrar<ResistanceChangedFn, BuffPartCategoriesEn, bool, Entity> OnResistanceChanged
        {
            get { return new EventRegistrar<ResistanceChangedFn, BuffPartCategoriesEn, bool, Entity>(Entity, "OnResistanceChanged"); }
        }

        /// <summary>
        /// This event is raised when a buff gets applied
        /// </summary>
        public EventRegistrar OnGotBuff
        {
            get { return new EventRegistrar(this, "OnGotBuff"); }
        }

        public EventRegistrar OnLostBuff
        {
            get { return new EventRegistrar(this, "OnLostBuff"); }
        }

        /// <summary>
        /// Adds a resistance against a buff part category
        /// </summary>
        private void AddSkillResistances(BuffPartCategoriesEn c)
        {
            skillResistances.Add(c);
            OnResistanceChanged.Raise(c, true, Entity);
        }

        private void RemoveSkillResistances(BuffPartCategoriesEn c)
        {
            skillResistances.Remove(c);
            OnResistanceChanged.Raise(c, false, Entity);
        }

        /// <summary>
        /// The list is copied and cleared before raising, so listeners that query HasResistance
        /// already see every resistance gone.
        /// </summary>
        private void ClearSkillResistances()
        {
            List<BuffPartCategoriesEn> lastResistances = new List<BuffPartCategoriesEn>(skillResistances);
            skillResistances.Clear();

            foreach (BuffPartCategoriesEn c in lastResistances)
            {
                OnResistanceChanged.Raise(c, false, Entity);
            }
        }

        /// <summary>
        /// Check if this unit resistant to given category (such as stun, slow, ... whatever)
        /// </summary>
        public bool HasResistance(BuffPartCategoriesEn r)
        {
            return skillResistances.Contains(r);
        }

        /// <summary>
        /// Matches by template, so any instance created from that template counts; an entity
        /// without a manager has no buffs.
        /// </summary>
        public static bool HasBuff(Entity e, EntityTemplate buff)
        {
            var bm = e.Cmp<BuffManager>();
            if (bm == null)
            {
                return false;
            }

            foreach (var bu in bm.CurrentAppliedBuffs)
            {
                if (bu.Entity.Template == buff)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Applies a buff to the current entity
        /// </summary>
        public void Apply(Buff buff)
        {
            /// we still haven't been created so we can't apply the buff now
            if (Entity.Lifetime == Server.Entity.LifetimeEn.Inactive)
            {
                pendingBuffs.Add(buff);
                return;
            }

            /// if we are immune to that buff we don't apply it
            if (IsBlockedByResistance(buff))
            {
                Entity.Log("Supressing buff {0} because we are resistant against it.", buff);
                suppressedBuffs.Add(buff);
                this.Dirty(DBuffManagerEn.SuppressedBuffs);
                return;
            }

            /// the aim is that there are only two buffs per category:
            /// - one is applied. applied buffs are the ones that being applied already.
            /// - suppressed bufffs are the ones that didn't get applied because another buff is already active
            ///   from the same category

            /// look for an already applied buff of the same category
            Buff sameCategoryBuff = string.IsNullOrEmpty(buff.Category) ? null : appliedBuffs.FirstOrDefault(b => (b.Category == buff.Category));

            /// if we already have a buff with the same category (skill, etc...) with a bigger 
            /// strength then we suppress this buff
            if (sameCategoryBuff != null && sameCategoryBuff.Strength > buff.Strength)
            {
                Entity.Log("Supressing buff {0} with strength {1} because {2} with strength {3} is already applied", buff, buff.Strength, sameCategoryBuff, sameCategoryBuff.Strength);
                suppressedBuffs.Add(buff);
                this.Dirty(DBuffManagerEn.SuppressedBuffs);
                return;
            }

            /// if we already have a buff with the same category then we remove the buff that's currently active
            /// and suppress that one after removing it and we apply our new buff.
            /// the suppressed buff will be reaplied when the applied buff will be removed
            if (sameCategoryBuff != null)
            {
                // The old buff's parts are undone before the new buff's parts act, so two buffs of
                // one category never act together.
                foreach (var part in sameCategoryBuff.Parts)
                {
                    part.UnApply(Entity);
                }

                /// we do not destroy the buff but add it to the suppressed list, since it should be
                /// released again once the applied buff ends it naturally
                appliedBuffs.Remove(sameCategoryBuff);
                sameCategoryBuff.RemoveBuffTarget(Entity);
                suppressedBuffs.Add(sameCategoryBuff);
                this.Dirty(DBuffManagerEn.SuppressedBuffs);
            }

            // The buff is listed and gets the target before its parts run, so parts that look up
            // CurrentAppliedBuffs or CurrentTargets already see it.
            appliedBuffs.Add(buff);
            buff.AddBuffTarget(Entity);
            this.Dirty(DBuffManagerEn.AppliedBuffs);

            /// apply the parts of this buff
            foreach (var part in buff.Parts)
            {
                part.Apply(Entity);
            }

            OnGotBuff.Raise();
        }

        /// <summary>
        /// Is this buff blocked by the resistance of this unit (e.g. unstoppable heroic perk will make the target immune
        /// to stuns,slows,freezes and so on)
        /// </summary>
        /// <param name="buff"></param>
        /// <returns></returns>
        private bool IsBlockedByResistance(Buff buff)
        {
            foreach (var part in buff.Parts)
            {
                BuffPartCategoriesEn category = part.Category;
                if (category != BuffPartCategoriesEn.None && HasResistance(category))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unapplies a buff to the current entity
        /// </summary>
        public void UnApply(Buff buff, bool keepEffectWhenBuffEnds)
        {
            /// if we aren't yet there, we just remove the buff
            if (Entity.Lifetime == Server.Entity.LifetimeEn.Inactive)
            {
                pendingBuffs.Remove(buff);
                return;
            }

            /// if we were suppressed we just remove it from the list of suppressed buffs
            if (suppressedBuffs.Remove(buff))
            {
                this.Dirty(DBuffManagerEn.SuppressedBuffs);
                return;
            }

            // With keepEffectWhenBuffEnds set, the parts stay in force after the buff leaves the
            // lists.
            appliedBuffs.Remove(buff);
            buff.RemoveBuffTarget(Entity);

            /// in this case the buff doesn't unapply
            if (!keepEffectWhenBuffEnds)
            {
                foreach (var part in buff.Parts)
                {
                    part.UnApply(Entity);
                }
            }

            /// we check if we have any suppressed buff which has the same category as the removed
            /// we take the first one and reapply it. The idea is that 
            /// currently only one buff of the same category can be applied, the rest are suppressed
            /// and once the applied buff ends, we take the next applied 
            if (!string.IsNullOrEmpty(buff.Category))
            {
                // The loop breaks right after removing from suppressedBuffs, so the enumeration
                // never resumes over the changed list. The first eligible buff in list order is
                // promoted, not the strongest.
                foreach (var b in suppressedBuffs)
                {
                    // A suppressed buff still blocked by a resistance is skipped and stays
                    // suppressed.
                    if (b.Category == buff.Category && !IsBlockedByResistance(b))
                    {
                        appliedBuffs.Add(b);
                        b.AddBuffTarget(Entity);

                        suppressedBuffs.Remove(b);
                        this.Dirty(DBuffManagerEn.SuppressedBuffs);
                        


                        foreach (var part in b.Parts)
                        {
                            part.Apply(Entity);
                        }

                        break;
                    }
                }
            }

            this.Dirty(DBuffManagerEn.AppliedBuffs);

            OnLostBuff.Raise();
        }

        /// <summary>
        /// Only valid buffs carrying a HeroicPerk are copied, as fresh instances with the upgraded
        /// entity as both caster and target.
        /// </summary>
        public void UpgradeMonsterTo(Entity e)
        {
            foreach (var buff in CurrentAppliedBuffs)
            {
                if (buff.IsValid() && buff.Entity.Has<HeroicPerk>())
                {
                    EntityTemplate template = buff.Entity.Template;

                    var newBuff = e.BeginCreate(template);
                    var newBuffc = newBuff.Cmp<Buff>();
                    if (newBuffc != null)
                    {
                        newBuffc.Caster = e;
                        newBuffc.AddTarget(e);
                    }

                    World.EndCreate(newBuff);
                    
                }
            }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                // Apply can only append to pendingBuffs while the entity is inactive, so the list
                // does not grow during this loop; it is cleared once afterwards.
                for (int i = 0; i < pendingBuffs.Count; i++)
                {
                    this.Assert(pendingBuffs[i].IsValid(), "BuffManager has pending buff that is not invalid: {0}", pendingBuffs[i]);
                    if (pendingBuffs[i].IsValid())
                    {
                        Apply(pendingBuffs[i]);
                    }
                }
                pendingBuffs.Clear();

                if (Entity.Combat != null)
                {
                    Entity.Combat.Died.Register0(OnDied);
                }
            }
            else
            {
                // On load, null entries are dropped and each remaining applied buff re-registers
                // this entity as a target; parts are not applied again.
                pendingBuffs.RemoveAll(Utils.IsNull);
                appliedBuffs.RemoveAll(Utils.IsNull);

                if (appliedBuffs != null)
                {
                    for (int i = 0; i < appliedBuffs.Count; i++)
                    {
                        appliedBuffs[i].AddBuffTarget(Entity);
                    }
                }
            }
        }

        private void OnDied()
        {
            // Only buffs with a positive duration end on death; others stay applied.
            for (int i = appliedBuffs.Count - 1; i >= 0; --i)
            {
                Buff b = appliedBuffs[i];
                if (b.Duration > 0)
                {
                    b.RemoveTarget(Entity); //also removes us from the list, so we loop backwards 
                }
            }
        }
    }
}
