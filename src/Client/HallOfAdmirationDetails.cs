/*
 * Details panel for a hospital room, showing its efficiency percentage and bar plus each
 * workstation's healing worker. Events from the hospital, its workstations and their beds only set
 * the dirty flag, and EvilUpdate redraws once per update when the flag is set. The overrides
 * supply the hospital and its workstations to the shared workstation panel logic, and they decide
 * how slots, outcome icon and progress are filled. Close undoes the subscriptions made in Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class HallOfAdmirationDetails : WorkstationDetailsContainer, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		[SerializeField]
		private UnityEngine.Object efficiencyValue;
		[SerializeField]
		private Image efficiencyBar;

		private HospitalClient hospital;

		void IEvilUpdate.EvilUpdate()
		{
			if (dirty)
			{
				dirty = false;
				UpdateUI();
			}
		}

		private UpgradeToTMPro _efficiencyValue { get { return new UpgradeToTMPro(efficiencyValue); } }

		protected override RoomWithWorkstationsClient Room { get { return hospital; } }
		protected override WorkstationClient[] Workstations { get { return hospital != null ? hospital.Workstations : null; } }

		public override void Init(GameObject go)
		{
			// The hospital is assigned before base.Init, so the Room and Workstations overrides
			// already return it during that call.
			hospital = go.GetComponent<HospitalClient>();
			base.Init(go);

			if (hospital != null)
			{
				hospital.OnEfficiencyFactorChanged += SetDirty;
				hospital.OnWorkstationsChanged += OnWorkstationsChanged;
				// Called with no old list and the current workstations as the new list, then
				// mirrored in Close with the arguments swapped.
				OnWorkstationsChanged(null, hospital.Workstations);
				UpdateUI();
			}
		}

		/// <summary>
		/// The register and unregister branches touch the same three handlers, so a workstation is
		/// unhooked exactly as it was hooked.
		/// </summary>
		protected override void RegisterOnWorkstation(WorkstationClient workstation, bool register)
		{
			if (register)
			{
				workstation.OnWorkingUnitsChanged += SetDirty;
				workstation.OnWorkingUnitsMotivationChanged += SetDirty;

				BedGimmickClient bedGimmick = workstation.GetComponent<BedGimmickClient>();
				if (bedGimmick != null)
				{
					bedGimmick.OnHealingWorkerChanged += SetDirty;
				}
			}
			else
			{
				workstation.OnWorkingUnitsChanged -= SetDirty;
				workstation.OnWorkingUnitsMotivationChanged -= SetDirty;

				BedGimmickClient bedGimmick = workstation.GetComponent<BedGimmickClient>();
				if (bedGimmick != null)
				{
					bedGimmick.OnHealingWorkerChanged -= SetDirty;
				}
			}
		}

		protected override void SetWorkstationSlots(WorkstationDetails workstationUI, WorkstationClient workstation)
		{
			// Only the first slot is ever filled, with the bed's healing worker. Every slot from
			// slots onward is hidden, so a workstation that is null or has no worker shows none.
			int slots = 0;
			if (workstation != null)
			{
				BedGimmickClient bedGimmick = workstation.GetComponent<BedGimmickClient>();
				if (bedGimmick != null && bedGimmick.HealingWorker != null)
				{
					UnitClient unit = bedGimmick.HealingWorker.GetComponent<UnitClient>();
					if (unit != null)
					{
						slots++;
						workstationUI.workstationSlots[0].slotIcon.sprite = unit.iconSmall;
					}

					IEnumerable<BuffClient> motivatedBuffs = BuffManagerClient.GetBuffsOfType(bedGimmick.HealingWorker, BuffType.Motivated);
					// The motivated marker follows the worker's Motivated buffs. If the worker has
					// no UnitClient, slots stays 0 and this slot is hidden anyway.
					workstationUI.workstationSlots[0].motivated.gameObject.SetActive(motivatedBuffs.Any());
				}
			}

			for (int i = slots; i < workstationUI.workstationSlots.Count; i++)
			{
				workstationUI.workstationSlots[i].gameObject.SetActive(false);
			}
		}

		protected override bool IsProducing(WorkstationClient workstation) { return workstation != null && workstation.WorkingUnits != null && workstation.WorkingUnits.Length > 0; }
		protected override Sprite GetOutcomeSprite(WorkstationClient workstation)
		{
			// Shows the first working unit's small icon, or null when there are none.
			if (workstation != null && workstation.WorkingUnits != null && workstation.WorkingUnits.Length > 0)
			{
				GameObject workingUnit = workstation.WorkingUnits[0];
				if (workingUnit != null)
				{
					UnitClient unit = workingUnit.GetComponent<UnitClient>();
					if (unit != null)
					{
						return unit.iconSmall;
					}
				}
			}
			return null;
		}

		protected override void UpdateOutcomeProgress(UpdateableImage image, WorkstationClient workstation)
		{
			if (workstation != null)
			{
				BedGimmickClient bedGimmick = workstation.GetComponent<BedGimmickClient>();
				if (bedGimmick != null && bedGimmick.HealingWorker != null)
				{
					// Progress is all or nothing: full while a healing worker occupies the bed,
					// and empty otherwise.
					image.fillAmount = 1;
					return;
				}
			}
			image.fillAmount = 0;
		}

		private void UpdateUI()
		{
			if (hospital != null)
			{
				_efficiencyValue.s_text(LocaManager.FormatPercentFactor(hospital.DisplayedEfficiencyFactor));
				// The efficiency factor feeds both the percent text and the bar fill, with a
				// factor of 1 drawing a full bar.
				efficiencyBar.fillAmount = hospital.DisplayedEfficiencyFactor;
				UpdateWorkstations();
			}
		}

		public override void Close()
		{
			// The base panel closes first, and then the hospital events are unhooked and every
			// workstation is unregistered before this panel is destroyed.
			base.Close();

			if (hospital != null)
			{
				hospital.OnEfficiencyFactorChanged -= SetDirty;
				hospital.OnWorkstationsChanged -= OnWorkstationsChanged;
				OnWorkstationsChanged(hospital.Workstations, null);
			}
			Destroy(gameObject);
		}

		#region Debugging
		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }
		#endregion
	}
}
