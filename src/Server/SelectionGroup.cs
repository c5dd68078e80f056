/*
 * Keeps a persisted list of units as a group and hooks each live member's death and before-destroy
 * events, so destroyed members leave the list and LastUnitDied is raised once no member is alive.
 * After loading, OnEndCreate cleans the list. Null and duplicate entries are dropped. Members that
 * are not yet valid are moved to inactiveEntites, and a Unit.Created handler re-adds each one when
 * it appears, then unhooks itself once that set is empty. The remaining methods add or remove
 * members in bulk from a group or raid, change their owner, apply buffs, clear the group, or
 * destroy every member.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class SelectionGroup : IComponent, IComponentCreationCallback, IValidatableObject
    {
        public Entity Entity { get; private set; }

        [EvilRequireComponent(typeof(Combat))]
        [Persist] private List<Unit> members = new List<Unit>();
        /// <summary>
        /// Non-null only while some loaded members wait to become valid, and exactly then
        /// OnUnitCreated is registered on Unit.Created.
        /// </summary>
        [Persist, Hidden] private HashSet<Unit> inactiveEntites;

        public IEnumerable<Unit> Members
        {
            get
            {
                return members;
            }
        }

        public delegate void DiedFn(Combat victim, Combat killer);

        public EventRegistrar<DiedFn, Combat, Combat> LastUnitDied
        {
            get
            {
                // Each access builds a new registrar over this component and the event name
                // string.
                return new EventRegistrar<DiedFn, Combat, Combat>(this, "LastUnitDied");
            }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                LoggingBase<IComponent>.Assert(this, members != null, "Template.GenerateBlock still doesn't work. Reopen DGS2-1112");
                if (members == null)
                {
                    members = new List<Unit>();
                }
                else
                {
                    // Walking from the end lets RemoveAt drop an entry without skipping the next
                    // one: removing index 2 of three leaves indexes 0 and 1 where they were.
                    for (int i = members.Count - 1; i >= 0; --i)
                    {
                        LoggingBase<IComponent>.Assert(this, members[i] != null, "SelectionGroup member {0} is null; Entity: [{1}] {2}", i, Entity.Id, Entity);
                        if (members[i] == null)
                        {
                            members.RemoveAt(i);
                        }
                        else if (!members[i].IsValid())
                        {
                            // Only the first invalid member hooks Unit.Created; later ones just
                            // join the set.
                            if (inactiveEntites == null)
                            {
                                Unit.Created.Register(OnUnitCreated);
                                inactiveEntites = new HashSet<Unit>();
                            }
                            inactiveEntites.Add(members[i]);
                            members.RemoveAt(i);
                        }
                        else if (members.IndexOf(members[i], i + 1) != -1)
                        {
                            LoggingBase<IComponent>.Fail(this, "Duplicate selection group member '{1}' at {0} and somewhere later", i, members[i]);
                            members.RemoveAt(i);
                        }
                        else
                        {
                            RegisterEvents(members[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This runs for every created unit while the set exists. Units not in the set change
        /// nothing. When the set empties, the handler unhooks and the field goes back to null,
        /// keeping the two in step.
        /// </summary>
        public void OnUnitCreated(Unit member)
        {
            LoggingBase<IComponent>.Assert(this, inactiveEntites != null, string.Empty);
            if (inactiveEntites == null)
            {
                return;
            }
            if (inactiveEntites.Remove(member))
            {
                AddMember(member);
            }
            if (inactiveEntites.Count == 0)
            {
                Unit.Created.Unregister(OnUnitCreated);
                inactiveEntites = null;
            }
        }

        public void AddMember(Unit member)
        {
            LoggingBase<IComponent>.Assert(this, member != null, "Trying to add a null-member to selection group '{0}'", this);
            if (member == null)
            {
                return;
            }
            // Events are hooked only when AddUniqueRef returns true, so handlers are not attached
            // again through this call.
            if (members.AddUniqueRef(member))
            {
                RegisterEvents(member);
            }
        }

        public void RemoveMemberUnit(Unit member)
        {
            LoggingBase<IComponent>.Assert(this, member != null, "Trying to remove a null-member to selection group '{0}'", this);
            if (member == null)
            {
                return;
            }
            // Unhooks before removing, and both steps run even for a unit that is not in the list.
            UnregisterEvents(member);
            members.Remove(member);
        }

        private void RegisterEvents(Unit member)
        {
            // The member's entity must have a Combat component, because the Cmp<Combat>() result
            // is used directly.
            member.Entity.Cmp<Combat>().Died.Register(OnUnitDied);
            // This handler is what drops destroyed units from the list, and DestroyAllMembers
            // depends on it.
            member.Entity.OnBeforeDestroyed.Register(RemoveMember);
        }

        private void UnregisterEvents(Unit member)
        {
            member.Entity.OnBeforeDestroyed.Unregister(RemoveMember);
            member.Entity.Cmp<Combat>().Died.Unregister(OnUnitDied);
        }

        public void RemoveMember(Entity entity)
        {
            var unit = entity.Cmp<Unit>();
            LoggingBase<IComponent>.Assert(this, unit != null, "Trying to remove entity '{0}' from selection group '{1}', but the entity didn't have a Unit component!", entity, this);
            if (unit == null)
            {
                return;
            }
            if (entity.Combat != null && Combat.IsAlive(entity))
            {
                // A unit destroyed while alive is reported as a death with a null killer before it
                // is removed.
                OnUnitDied(entity.Combat, null);
            }
            RemoveMemberUnit(unit);
        }

        public void AddSelectionGroup(SelectionGroup group)
        {
            for (int i = 0; i < group.members.Count; ++i)
            {
                AddMember(group.members[i]);
            }
        }

        public void AddRaid(Raid raid)
        {
            foreach (var raidMember in raid.Members)
            {
                AddMember(raidMember.Entity.Cmp<Unit>());
            }
        }

        public void RemoveSelectionGroup(SelectionGroup group)
        {
            // Removing its own members in a foreach would change the list being enumerated, which
            // List<T> rejects, so this case uses Clear instead.
            if (group == this)
            {
                LoggingBase<IComponent>.Fail(this, "Removing selection group members from itself. Mistake? Use Clear if that's what you wanted to do");
                Clear();
                return;
            }
            foreach (Unit member in group.members)
            {
                RemoveMemberUnit(member);
            }
        }

        public void RemoveRaid(Raid raid)
        {
            foreach (var raidMember in raid.Members)
            {
                RemoveMemberUnit(raidMember.Entity.Cmp<Unit>());
            }
        }

        public bool IsMember(Unit unit)
        {
            return members.Contains(unit);
        }

        public bool ChangeOwner(OwnerEn owner)
        {
            // True when at least one member has a Brain. Those members take the owner on the next
            // frame; the others take it at once.
            bool isAi = false;
            for (int i = 0; i < members.Count; i++)
            {
                // Unlike the other asserts, this one is called without the component as its first
                // argument.
                LoggingBase<IComponent>.Assert(members[i] != null, "SelectionGroup member {0} is null; Entity: '{1}' '{2}'", i, Entity.Id, Entity);
                if (members[i] == null)
                {
                    continue;
                }
                if (members[i].Entity.Brain != null)
                {
                    isAi = true;
                    members[i].Entity.Brain.SetOwnerNextFrame(owner);
                    continue;
                }
                members[i].Entity.Owner = owner;
            }
            return isAi;
        }

        public void Clear()
        {
            // Removing from the end keeps the indexes of the entries not yet visited.
            for (int i = members.Count - 1; i >= 0; --i)
            {
                RemoveMemberUnit(members[i]);
            }
            LoggingBase<IComponent>.Assert(this, members.Count == 0, "After clearing all members from selection group '{0}' it was not empty, there were still {1} members left, for example '{2}'", this, members.Count, members.Count <= 0 ? string.Empty : members[0].ToString());
        }

        public void DestroyAllMembers()
        {
            for (int i = members.Count - 1; i >= 0; --i)
            {
                // Nothing is removed here directly; the list shrinks only through RemoveMember on
                // OnBeforeDestroyed, and the assert after the loop checks the result.
                World.Destroy(members[i]);
            }
            LoggingBase<IComponent>.Assert(this, members.Count == 0, "After destroying all members of selection group '{0}' it was not empty, there were still {1} members left, for example '{2}'", this, members.Count, members.Count <= 0 ? null : members[0]);
        }

        private void OnUnitDied(Combat victim, Combat killer)
        {
            // A member counts as dead when it has no Combat or is not Alive. All is true for an
            // empty list, so a group with no members also raises the event.
            if (members.All(member => {
                var combat = member.Entity.Cmp<Combat>();
                return combat == null || !combat.Alive;
            })) {
                LastUnitDied.Raise(victim, killer);
            }
        }

        public void AddToBuff(Buff buff)
        {
            // Only current members become targets; units added later are not added to the buff by
            // this group.
            for (int i = 0; i < members.Count; ++i)
            {
                buff.AddTarget(members[i].Entity);
            }
        }

        public void RemoveFromBuff(Buff buff)
        {
            for (int i = 0; i < members.Count; ++i)
            {
                buff.RemoveTarget(members[i].Entity);
            }
        }

        public void ActivateEntities()
        {
            if (inactiveEntites == null)
            {
                return;
            }
            // The loop runs over an array copy, so it is not broken if OnUnitCreated removes
            // entries or nulls the field while entities are activated.
            foreach (Unit unit in inactiveEntites.ToArray())
            {
                World.ActivateEntity(unit.Entity);
            }
        }
    }
}
