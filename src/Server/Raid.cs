/*
 * Keeps a persisted list of raid members, a separate list of members that were inactive when the
 * raid was created, and a cached leader computed only when needed. Adding or removing a member
 * hooks or unhooks its Combat Died and Revived events once the entity allows it, and each change
 * clears the cached leader so the next Leader read recomputes it. When a member dies and no valid
 * member is still alive, OnLastMemberDied is raised with that victim. OnEndCreate runs after
 * creation or loading: it sorts out inactive and invalid members, registers events and points
 * every member back at this raid.
 */
using Seltalia.Server;
using Seltalia.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Server
{
    public class Raid : IDisposable, IComponent, IComponentCreationCallback, IComponentEntityPriorized, IValidatableObject
    {
        public delegate void OnLastMemberDiedFn(Combat lastMember);

        public Entity Entity { get; private set; }

        public EventRegistrar OnLeaderChanged { get { return new EventRegistrar(this, "OnLeaderChanged"); } }

        [Persist]
        [Hidden]
        List<RaidMember> inactiveMembers = null;

        [NonSerialized]
        [ShowInInspector]
        [Hidden]
        RaidMember leader = null;

        public RaidMember Leader
        {
            get
            {
                if (leader == null)
                {
                    RecalculateLeader();
                }
                return leader;
            }
        }

        [Persist]
        List<RaidMember> members = new List<RaidMember>();

        public EventRegistrar<OnLastMemberDiedFn, Combat> OnLastMemberDied { get { return new EventRegistrar<OnLastMemberDiedFn, Combat>(this, "OnLastMemberDied"); } }

        public IEnumerable<RaidMember> Members { get { return members.Where(Utils.IsValid); } }

        public void AddMember(RaidMember member)
        {
            // A duplicate add returns early, so a member's events are not registered twice through
            // this path.
            if (members.Contains(member))
            {
                return;
            }
            if (inactiveMembers != null)
            {
                inactiveMembers.Remove(member);
                if (inactiveMembers.Count == 0)
                {
                    inactiveMembers = null;
                }
            }

            members.Add(member);
            member.raid = this;
            // Before the entity is valid only the list and the back reference are set; event
            // registration then depends on OnEndCreate.
            if (Entity.Valid)
            {
                RegisterEvents(member, true);
                SetLeaderInvalid();
            }
        }

        public void RemoveMember(RaidMember member)
        {
            if (!members.Remove(member))
            {
                return;
            }

            // A removed member that is no longer valid keeps its raid field and event
            // registrations untouched.
            if (!member.IsValid())
            {
                return;
            }

            member.raid = null;
            if (Entity.IsInitialized(this))
            {
                RegisterEvents(member, false);
                SetLeaderInvalid();
                // Removing the last member destroys the raid itself through World.Destroy.
                if (members.Count == 0 && Entity.IsInitialized(this))
                {
                    World.Destroy(this);
                }
            }
        }

        public void Dispose()
        {
            foreach (RaidMember m in members)
            {
                if (m != null)
                {
                    m.raid = null;
                }
            }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            SetLeaderInvalid();
            if (isNewCreated)
            {
                // Walks backwards so RemoveAt never shifts an unvisited index: with three members,
                // removing index 2 leaves indices 0 and 1 where they were.
                for (int i = members.Count - 1; i >= 0; --i)
                {
                    // Members still inactive when the raid is created are kept as inactive, not
                    // dropped.
                    if (members[i] != null && members[i].Entity.Lifetime <= Entity.LifetimeEn.Inactive)
                    {
                        if (inactiveMembers == null)
                        {
                            inactiveMembers = new List<RaidMember>();
                        }
                        inactiveMembers.Add(members[i]);
                        members.RemoveAt(i);
                    }
                }

                // Invalid members are logged and dropped before events are registered, because
                // RegisterEvents reads each member's Entity.Combat.
                if (!members.All(ValidateObjectExtension.IsValid))
                {
                    LoggingBase<IComponent>.Fail(this, "There are invalid members in this raid!");
                    members.RemoveAll(delegate (RaidMember m) { return !m.IsValid(); });
                }

                foreach (RaidMember m in members)
                {
                    RegisterEvents(m, true);
                }
            }
            else
            {
                // A loaded raid drops invalid entries silently and registers no events in this
                // branch.
                members.RemoveAll(Utils.IsNotValid);
                if (inactiveMembers != null)
                {
                    inactiveMembers.RemoveAll(Utils.IsNotValid);
                    if (inactiveMembers.Count == 0)
                    {
                        inactiveMembers = null;
                    }
                }
            }
            // Back references are set for inactive members too, not only active ones.
            foreach (RaidMember m in members)
            {
                m.raid = this;
            }
            if (inactiveMembers != null)
            {
                foreach (RaidMember m in inactiveMembers)
                {
                    m.raid = this;
                }
            }
        }

        void RegisterEvents(RaidMember m, bool reg)
        {
            Combat c = m.Entity.Combat;
            if (reg)
            {
                // Unregister later receives new delegates; delegates built from the same method
                // and target compare equal, so they match these registrations.
                c.Died.Register1(new Action<Combat>(OnMemberDied));
                c.Revived.Register0(new Action(SetLeaderInvalid));
            }
            else
            {
                c.Died.Unregister(new Action<Combat>(OnMemberDied));
                c.Revived.Unregister(new Action(SetLeaderInvalid));
            }
        }

        private void OnMemberDied(Combat victim)
        {
            // All returns true on an empty sequence, so the event also fires when no valid member
            // remains.
            if (Members.All(m => !Combat.IsAlive(m.Entity)))
            {
                OnLastMemberDied.Raise(victim);
            }
            SetLeaderInvalid();
        }

        void SetLeaderInvalid()
        {
            leader = null;
        }

        [ServerContextMenu]
        void RecalculateLeader()
        {
            RaidMember prevLeader = leader;

            // Taking the minimum of the negated priority picks the highest LeaderPriority:
            // priorities 3 and 7 become -3 and -7, so the member with 7 leads. A member without
            // FightActivity scores 0, ranking like priority 0; dead members never qualify.
            leader = Members.Where(IsLeaderMaterial).MinItem(GetNegativePriority);

            // Compares references, and the change event is raised only once the raid is
            // initialized.
            if (!ReferenceEquals(prevLeader, leader) && Entity.IsInitialized(this))
            {
                OnLeaderChanged.Raise();
            }
        }

        bool IsLeaderMaterial(RaidMember m)
        {
            // The asserts report problems, but the return still guards against null and a missing
            // Combat.
            LoggingBase<IComponent>.Assert(this, m != null, "Raid has a null member!");
            LoggingBase<IComponent>.Assert(this, m.IsValid(), "Raid has an invalid member: '{0}'", m);
            LoggingBase<IComponent>.Assert(this, m.Entity.IsValid(), "Raid has an invalid member entity: '{0}'", m);
            LoggingBase<IComponent>.Assert(this, m.Entity.Combat != null, "Raid has an non-combat member: '{0}'", m);
            return m != null && m.Entity.Combat != null && m.Entity.Combat.Alive;
        }

        int GetNegativePriority(RaidMember m)
        {
            if (!m.IsValid())
            {
                // Members already filters out invalid entries before RecalculateLeader calls this.
                return int.MinValue;
            }

            FightActivity fightActivity = m.Entity.Cmp<FightActivity>();

            if (fightActivity == null)
            {
                return 0;
            }

            return -fightActivity.LeaderPriority;
        }

        public EntityCreationPriority EntityConstructionPriority { get { return EntityCreationPriority.Raid; } }
    }
}
