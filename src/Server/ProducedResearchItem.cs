/*
 * Research item that is worked off at a research station: Points is the target, Current the
 * progress so far, and CurrentResearchStation the station holding the item. A click checks and
 * pays, then moves the item onto a free or selected station. When a ResearchItemBuff is present,
 * it replaces the cost rules with per-level ones.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
    public class ProducedResearchItem : ResearchItem
    {
        /// <summary>
        /// Defaults to 10; ResearchItemBuff overwrites it with the first level's points when the
        /// entity is newly created.
        /// </summary>
        [SynchAttribute, PersistAttribute]
        float points = 10f;

        [SynchAttribute, PersistAttribute, Hidden]
        private float current;

        [SynchAttribute, PersistAttribute, Hidden]
        private ResearchStation currentResearchStation;

        public ProducedResearchItem()
        {
        }

        public float Points
        {
            get { return points; }
            set { ServerUtils.Set(this, 55647, ref points, value); }
        }

        public float Current
        {
            get { return current; }
            set { ServerUtils.Set(this, 53373, ref current, value); }
        }

        public ResearchStation CurrentResearchStation
        {
            get { return currentResearchStation; }
            set { ServerUtils.Set(this, 8412, ref currentResearchStation, value); }
        }

        /// <summary>
        /// A Valid context is an error message and ends the click. The station check runs before
        /// base.OnClickImpl, which checks again, pays and sets InResearch.
        /// </summary>
        protected override LocaContext OnClickImpl(RingMenuProvider provider)
        {
            LocaContext context = CanBeResearched();
            if (context.Valid) return context;

            ResearchStation station = FindResearchStation(provider, false);
            if (station == null) return Loca.builderror_needs_research_gimmick;

            LocaContext result = base.OnClickImpl(provider);

            if (InResearch)
            {
                // Research on an earlier station still linked to this item is cancelled with
                // refund, so the item is moved rather than left on two stations.
                if (CurrentResearchStation.IsValid()) CurrentResearchStation.CancelResearch(true);
                station.StartResearch(this);

                RoomCollection collection = provider.Entity.Cmp<RoomCollection>();
                // Clearing the selection makes later lookups search the workstations instead.
                if (collection != null) collection.SelectedWorkstation = null;
            }

            return result;
        }

        /// <summary>
        /// With a buff, the next level's cost is paid from the owner's stock; otherwise the base
        /// pays the BuildCost against the provider's room.
        /// </summary>
        protected override void PayBuildCost(RingMenuProvider provider)
        {
            ResearchItemBuff buff = Entity.Cmp<ResearchItemBuff>();
            if (buff == null)
            {
                base.PayBuildCost(provider);
                return;
            }

            ResearchItemBuff.LevelBuildCost cost = buff.GetBuildCost();
            BuildCost.Pay(Entity.Owner, cost);
        }

        /// <summary>
        /// A selected workstation's station wins regardless of its state; otherwise the first
        /// station whose busy state matches findResearching is returned. Example: with idle S1,
        /// busy S2 and no selection, true gives S2 and false gives S1.
        /// </summary>
        public static ResearchStation FindResearchStation(RingMenuProvider provider, bool findResearching)
        {
            RoomCollection collection = provider.Entity.Cmp<RoomCollection>();
            if (collection == null) return null;

            if (collection.SelectedWorkstation != null)
            {
                ResearchStation station = collection.SelectedWorkstation.Entity.Cmp<ResearchStation>();
                if (station != null) return station;
            }

            if (!collection.HasWorkstations) return null;

            foreach (Workstation workstation in collection.Workstations)
            {
                ResearchStation station = workstation.Entity.Cmp<ResearchStation>();
                if (station == null) continue;
                if (findResearching && station.CurrentlyResearching != null) return station;
                if (!findResearching && station.CurrentlyResearching == null) return station;
            }

            return null;
        }

        protected override LocaContext CheckBuildCost()
        {
            ResearchItemBuff buff = Entity.Cmp<ResearchItemBuff>();
            if (buff == null) return base.CheckBuildCost();
            return buff.CheckBuildCost();
        }
    }
}
