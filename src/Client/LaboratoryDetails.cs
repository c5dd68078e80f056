/*
 * Details panel for a room with an ArmoryClient, showing its displayed efficiency as percent text
 * and a fill bar, plus the base container's workstation list. Init subscribes to the armory's
 * events and Close must remove them again. Efficiency changes only mark the panel dirty, so
 * EvilUpdate redraws at most once per update. Workstations whose trainee is in training count as
 * producing and show that training's small unit icon.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class LaboratoryDetails : WorkstationDetailsContainer, IEvilUpdate
	{
		[SerializeField]
		private Object efficiencyValue;

		[SerializeField]
		private Image efficiencyBar;

		private ArmoryClient armory;

		private UpgradeToTMPro _efficiencyValue
		{
			get { return new UpgradeToTMPro(efficiencyValue); }
		}


		void IEvilUpdate.EvilUpdate()
		{
			if (dirty)
			{
				dirty = false;
				UpdateUI();
			}
		}

		protected override RoomWithWorkstationsClient Room
		{
			get { return armory; }
		}

		protected override WorkstationClient[] Workstations
		{
			get { return armory != null ? armory.Workstations : null; }
		}


		public override void Init(GameObject go)
		{
			// Assigned before base.Init so the Room and Workstations overrides already return this
			// armory if the base reads them during init.
			armory = go.GetComponent<ArmoryClient>();
			base.Init(go);

			if (armory != null)
			{
				armory.OnEfficiencyFactorChanged += SetDirty;
				armory.OnWorkstationsChanged += OnWorkstationsChanged;
				// Passing null as the old list and the current workstations as the new one
				// registers them all; Close passes the same arguments in reverse order.
				OnWorkstationsChanged(null, armory.Workstations);
				UpdateUI();
			}
		}

		private void UpdateUI()
		{
			if (armory != null)
			{
				_efficiencyValue.s_text(LocaManager.FormatPercentFactor(armory.DisplayedEfficiencyFactor));
				efficiencyBar.fillAmount = armory.DisplayedEfficiencyFactor;

				UpdateWorkstations();
			}
		}

		public override void Close()
		{
			base.Close();
			if (armory != null)
			{
				armory.OnEfficiencyFactorChanged -= SetDirty;
				armory.OnWorkstationsChanged -= OnWorkstationsChanged;
				OnWorkstationsChanged(armory.Workstations, null);
			}

			GameObject.Destroy(this.gameObject);
		}


		protected override bool IsProducing(WorkstationClient workstation)
		{
			var upgradeRingGimmickClient = workstation.GetComponent<UpgradeRingGimmickClient>();
			if (upgradeRingGimmickClient != null && upgradeRingGimmickClient.Trainee != null && upgradeRingGimmickClient.Trainee.CurrentTraining != null)
			{
				return true;
			}

			return base.IsProducing(workstation);
		}

		protected override Sprite GetOutcomeSprite(WorkstationClient workstation)
		{
			var upgradeRingGimmickClient = workstation.GetComponent<UpgradeRingGimmickClient>();
			if (upgradeRingGimmickClient != null && upgradeRingGimmickClient.Trainee != null && upgradeRingGimmickClient.Trainee.CurrentTraining != null)
			{
				return upgradeRingGimmickClient.Trainee.CurrentTraining.Template.ClientPrefab.GetComponent<UnitClient>().iconSmall;
			}

			// With no current research there is no outcome to show, so the base lookup is skipped.
			if( workstation.currentlyResearching == null) return null;

			return base.GetOutcomeSprite(workstation);
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
