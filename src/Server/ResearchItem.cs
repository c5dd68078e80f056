/*
 * Base research entry in the ring menu: it tracks whether it is researched or in progress, gates a
 * click by tier, dependencies and cost, pays, and marks itself in research. Finishing raises
 * OnResearched and, if a station of the owner still holds the item, sends a notification.
 * Subclasses swap cost checking and payment through the two virtual hooks.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    public class ResearchItem : RingMenuItem
    {
        [SynchAttribute, PersistAttribute]
        bool isResearched;

        [SynchAttribute, PersistAttribute, Seltalia.Shared.Hidden]
        bool inResearch;

        public ResearchItem()
        {
        }

        /// <summary>
        /// An item counts as done exactly when it is researched, which the dependency checks in
        /// CanBeResearched rely on.
        /// </summary>
        public override bool Done
        {
            get
            {
                return this.IsResearched;
            }
        }

        public EventRegistrar<Action<EntityTemplate>, EntityTemplate> OnResearched
        {
            // A new registrar is built on each access, bound to this component and the
            // OnResearched event name.
            get { return new EventRegistrar<Action<EntityTemplate>, EntityTemplate>(this, "OnResearched"); }
        }

        public bool IsResearched
        {
            get { return isResearched; }
            set
            {
                // Setting true clears InResearch first. ResearchFinished then runs every time true
                // is set, even if the item was already researched.
                if (value)
                {
                    InResearch = false;
                }
                ServerUtils.Set(this, 37604, ref isResearched, value);

                if (isResearched)
                {
                    ResearchFinished();
                }
            }
        }

        public bool InResearch
        {
            get { return inResearch; }
            set { ServerUtils.Set(this, 10368, ref inResearch, value); }
        }

        /// <summary>
        /// Returns the first failing reason, in order: already researched, the owner's throne room
        /// tier below Tier (no throne room counts as 0), an unfinished dependency, then cost.
        /// Example: no throne room and Tier 1 give research_not_available.
        /// </summary>
        public LocaContext CanBeResearched()
        {
            if (IsResearched) return Loca.research_already_done;

            RingMenuManager manager = ManagerComponent<RingMenuManager>.GetInstance(Entity.Owner, true);
            ThroneRoom regionRoom = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();

            if ((regionRoom == null ? 0 : regionRoom.Tier) < this.Tier) return Loca.research_not_available;

            for (int i = 0; i < Dependencies.Length; i++)
            {
                RingMenuItem item = manager.GetItem(Dependencies[i]);
                if (!item.Done) return LocaContextExtension.Get<Loca.Research>(Loca.research_dependency_not_met, Dependencies[i]);
            }

            LocaContext buildCostResult = CheckBuildCost();
            if (buildCostResult.Valid) return buildCostResult;

            return LocaContext.Null;
        }

        protected virtual LocaContext CheckBuildCost()
        {
            LocaContext result = LocaContext.Null;
            BuildCost cost = Entity.Cmp<BuildCost>();
            if (cost != null) result = cost.CanBuild();
            return result;
        }

        /// <summary>
        /// The order is check, then pay, then set InResearch, so a refused click is never charged.
        /// </summary>
        protected override LocaContext OnClickImpl(RingMenuProvider provider)
        {
            LocaContext context = CanBeResearched();
            if (context.Valid) return context;

            PayBuildCost(provider);

            InResearch = true;

            return LocaContext.Null;
        }

        protected virtual void PayBuildCost(RingMenuProvider provider)
        {
            BuildCost cost = Entity.Cmp<BuildCost>();
            if (cost != null)
            {
                cost.Pay(provider.Entity.Cmp<Room>(), null);
            }
        }

        protected virtual void ResearchFinished()
        {
            OnResearched.Raise(Entity.Template);
            NotificationManager manager = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
            if (manager != null)
            {
                // The station is found through CurrentlyResearching, so the item must still be
                // linked when this runs. ResearchStation.AddPoints sets IsResearched before
                // calling CancelResearch, which keeps that link intact.
                ResearchStation researchStation = World.CmpList<ResearchStation>(Entity.Owner).FirstOrDefault(r => r.CurrentlyResearching == this);
                if (researchStation != null)
                {
                    LocaName item = Entity.Cmp<LocaName>();
                    ResearchItemBuff buff = Entity.Cmp<ResearchItemBuff>();
                    manager.Notify(NotificationType.ReasearchFinished, researchStation.Entity, item == null ? null : item.Title.id, buff == null ? 0 : buff.Level);
                }
            }
        }

        /// <summary>
        /// Only items below the given tier change. The result is IsResearched afterwards, which
        /// with a buff stays false when only some levels fall below the tier.
        /// </summary>
        public bool AutoResearchBelowTier(int tier)
        {
            if (Tier >= tier) return false;

            ResearchItemBuff buff = Entity.Cmp<ResearchItemBuff>();
            if (buff != null)
            {
                buff.AutoResearchBelowTier(tier);
            }
            else
            {
                IsResearched = true;
            }
            return IsResearched;
        }
    }
}
