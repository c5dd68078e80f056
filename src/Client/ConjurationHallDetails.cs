/*
 * Details panel for a conjuration hall. Init takes the hall component from the given object and
 * subscribes to its efficiency and workstation events. It also runs the workstation handler once
 * for the stations already present, then draws. Efficiency changes only set a dirty flag, and
 * EvilUpdate redraws once per frame while that flag is set. The redraw shows efficiency and a
 * shrine occupancy count, then refreshes the workstation list, which is limited to stations
 * carrying an upgrade ring. Close unsubscribes, treats the stations as removed and destroys the
 * panel.
 */
namespace Seltalia.Client
{
    using Seltalia.Shared;
    using Seltalia.Internal.Client;

    public class ConjurationHallDetails : WorkstationDetailsContainer, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        [UnityEngine.SerializeField]
        private UnityEngine.Object efficiencyValue;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image efficiencyBar;
        [UnityEngine.SerializeField]
        private UnityEngine.Object shrinesValue;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Image shrinesBar;
        private ConjurationHallClient arena;
        void Seltalia.Client.IEvilUpdate.EvilUpdate()
        {
            if (this.dirty)
            {
                // The flag is cleared before redrawing, so a SetDirty raised during UpdateUI
                // triggers another redraw next frame.
                this.dirty = false;
                this.UpdateUI();
            }
        }
        /// <summary>
        /// Builds a new wrapper around the serialized text object on every access.
        /// </summary>
        private UpgradeToTMPro _efficiencyValue
        {
            get
            {
                return new UpgradeToTMPro(this.efficiencyValue);
            }
        }
        private UpgradeToTMPro _shrinesValue
        {
            get
            {
                return new UpgradeToTMPro(this.shrinesValue);
            }
        }
        protected override RoomWithWorkstationsClient Room
        {
            get
            {
                return this.arena;
            }
        }
        protected override WorkstationClient[] Workstations
        {
            get
            {
                // Null when there is no hall or it has no workstations; otherwise only stations
                // with an UpgradeRingGimmickClient component are kept.
                return (this.arena == null ? null : this.arena.Workstations == null ? null : System.Linq.Enumerable.ToArray<WorkstationClient>(System.Linq.Enumerable.Where<WorkstationClient>((System.Collections.Generic.IEnumerable<WorkstationClient>)this.arena.Workstations, (global::System.Func<WorkstationClient, bool>)((w) => {
                return w.GetComponent<UpgradeRingGimmickClient>() != null;
            }))));
            }
        }
        public override void Init(UnityEngine.GameObject go)
        {
            // The hall must be found before base.Init, which can read it through the Room and
            // Workstations overrides.
            this.arena = go.GetComponent<ConjurationHallClient>();
            base.Init(go);
            if (this.arena != null)
            {
                this.arena.OnEfficiencyFactorChanged += this.SetDirty;
                this.arena.OnWorkstationsChanged += this.OnWorkstationsChanged;
                // Handles the stations present before subscribing as if they had just been added:
                // no previous list, current list second.
                this.OnWorkstationsChanged(null, this.arena.Workstations);
                this.UpdateUI();
            }
        }
        protected override bool IsProducing(WorkstationClient workstation)
        {
            // A station counts as producing when its first working unit is a training monster.
            return ((workstation.WorkingUnits != null) && (workstation.WorkingUnits.Length > 0) && (workstation.WorkingUnits[0].GetComponent<MonsterTrainingClient>() != null));
        }
        protected override UnityEngine.Sprite GetOutcomeSprite(WorkstationClient workstation)
        {
            if ((workstation.WorkingUnits != null) && (workstation.WorkingUnits.Length > 0))
            {
                var monster = workstation.WorkingUnits[0].GetComponent<MonsterTrainingClient>();
                if (monster != null)
                {
                    if (monster.CurrentTraining != null)
                    {
                        // Returns the small icon of the unit the current training produces.
                        // Without a training, a fixed sprite is loaded by name.
                        return monster.CurrentTraining.Template.ClientPrefab.GetComponent<UnitClient>().iconSmall;
                    }
                    else
                    {
                        return EvilUI.LoadSprite("ui_hord_research_armory_increase_xpgain");
                    }
                }
            }
            return null;
        }
        protected override void UpdateOutcomeProgress(UnityEngine.UI.UpdateableImage image, WorkstationClient workstation)
        {
            if ((workstation.WorkingUnits != null) && (workstation.WorkingUnits.Length > 0))
            {
                var monster = workstation.WorkingUnits[0].GetComponent<MonsterTrainingClient>();
                if (monster != null)
                {
                    if (monster.CurrentTraining != null)
                    {
                        // Training progress as a fraction: 3 of 12 seconds done gives 0.25.
                        // Without a training, the monster's combat XP progress is shown; otherwise
                        // the image is left unchanged.
                        image.fillAmount = (monster.CurrentTraining.TimeAlreadyDone) / monster.CurrentTraining.TrainingTime;
                    }
                    else
                    {
                        var brain = monster.GetComponent<CommonBrainDataClient>();
                        if (brain != null)
                        {
                            image.fillAmount = brain.CombatXpProgress;
                        }
                    }
                }
            }
        }
        protected override UnityEngine.GameObject JumpToTarget(WorkstationClient workstation)
        {
            if ((workstation.WorkingUnits != null) && (workstation.WorkingUnits.Length > 0))
            {
                // Jumps to the first working unit, or to the station itself when it has none.
                return workstation.WorkingUnits[0];
            }
            return workstation.gameObject;
        }
        private void UpdateUI()
        {
            if (this.arena != null)
            {
                UpgradeToTMPro tmp;
                tmp = this._efficiencyValue;
                tmp.s_text(LocaManager.FormatPercentFactor(this.arena.DisplayedEfficiencyFactor));
                this.efficiencyBar.fillAmount = this.arena.DisplayedEfficiencyFactor;
                var workingShrines = 0;
                var totalShrines = 0;
                // Counts over all of the hall's workstations, not the filtered Workstations list.
                for (int i = 0; i < this.arena.Workstations.Length; i++)
                {
                    var shrine = this.arena.Workstations[i].GetComponent<EvilShrineClient>();
                    if (shrine != null)
                    {
                        if (shrine.CurrentlyResurrecting != null)
                        {
                            workingShrines++;
                        }
                        // Capacity adds each shrine's maxWorkingUnits, while a shrine that is
                        // resurrecting adds just 1 to the working count. Two shrines of capacity 2
                        // with one resurrecting show "1 / 4" and a 0.25 bar.
                        totalShrines += this.arena.Workstations[i].maxWorkingUnits;
                    }
                }
                tmp = this._shrinesValue;
                tmp.s_text(workingShrines.ToString() + " / " + totalShrines.ToString());
                // Zero capacity gives an empty bar instead of a division by zero.
                this.shrinesBar.fillAmount = totalShrines > 0 ? ((float)workingShrines) / totalShrines : 0f;
                this.UpdateWorkstations();
            }
        }
        public override void Close()
        {
            base.Close();
            if (this.arena != null)
            {
                this.arena.OnEfficiencyFactorChanged -= this.SetDirty;
                this.arena.OnWorkstationsChanged -= this.OnWorkstationsChanged;
                // Mirrors Init: the current stations go to the handler as the previous list and
                // null as the new one, so they are handled as removed.
                this.OnWorkstationsChanged(this.arena.Workstations, null);
            }
            UnityEngine.Object.Destroy(this.gameObject);
        }
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get
            {
                return this._Debug_Updater;
            }
            set
            {
                this._Debug_Updater = value;
            }
        }
    }
}
