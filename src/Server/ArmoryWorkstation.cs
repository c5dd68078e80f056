/*
 * Workstation that turns production into research points. OnEndCreate caches the auto-added
 * ResearchStation, and the late callback picks a first research for newly created entities.
 * AddProduction feeds points and, once the current research finishes, asks the ArmoryManager for
 * the next one.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [AutoAddComponent(typeof(ResearchStation), new string[] { })]
    public class ArmoryWorkstation : Workstation, IComponentCreationCallbackLate
    {
        [NonSerialized]
        private ResearchStation researchStation;

        public override void OnEndCreate(bool isNewCreated)
        {
            researchStation = Entity.Cmp<ResearchStation>();
            base.OnEndCreate(isNewCreated);
        }

        public void OnEndCreateLate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                FindNewResearch();
            }
        }

        public override void AddProduction(float amount)
        {
            if(researchStation==null || researchStation.CurrentlyResearching == null)
            {
                return;
            }

            // Points are scaled by the owner's armory speed factor. If this completes the
            // research, CurrentlyResearching is null afterwards and the check below picks a new
            // one.
            researchStation.AddPoints(amount * Entity.GetManager<PlayerStats>().ArmorySpeedFactor);
            if(researchStation.CurrentlyResearching == null)
            {
                FindNewResearch();
            }
        }

        public void FindNewResearch()
        {
            // Does nothing while a research is running or the station is missing, so calling it
            // extra times cannot replace the current research.
            if (researchStation == null || researchStation.CurrentlyResearching != null)
            {
                return;
            }
            ArmoryManager arm = Entity.GetManager<ArmoryManager>(false);
            if(arm != null)
            {
                arm.FindFreeResearch(researchStation);
            }
        }

        public override bool CanWorkHere(Entity entity)
        {
            // Units may work here only while a research is active.
            return base.CanWorkHere(entity) && researchStation != null && researchStation.CurrentlyResearching != null;
        }
    }
}
