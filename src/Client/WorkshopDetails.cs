/*
 * Workshop form of the workstation panel, adding efficiency and toolbox readouts. Init finds the
 * workshop before the base Init so that Room and Workstations resolve during auto-selection. It
 * then subscribes to workshop events and draws once. Later events only set the inherited flag, and
 * EvilUpdate redraws on the next frame. Close unsubscribes and destroys the panel.
 */
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class WorkshopDetails : WorkstationDetailsContainer, IEvilUpdate
	{
		void IEvilUpdate.EvilUpdate()
		{
			if (dirty)
			{
				dirty = false;
				UpdateUI();
			}
		}

		[SerializeField]
		private Object efficiencyValue;
		private UpgradeToTMPro _efficiencyValue { get { return new UpgradeToTMPro(efficiencyValue); } }
		[SerializeField]
		private Image efficiencyBar;

		[SerializeField]
		private Object toolboxesValue;
		private UpgradeToTMPro _toolboxesValue { get { return new UpgradeToTMPro(toolboxesValue); } }
		[SerializeField]
		private Image toolboxesBar;

		private WorkshopClient workshop;

		protected override RoomWithWorkstationsClient Room { get { return workshop; } }
		protected override WorkstationClient[] Workstations { get { return workshop != null ? workshop.Workstations : null; } }

		public override void Init(GameObject go)
		{
			// This must come before base.Init, which reads Room and Workstations through the
			// overrides below.
			workshop = go.GetComponent<WorkshopClient>();

			base.Init(go);

			if (workshop != null)
			{
				workshop.OnEfficiencyFactorChanged += SetDirty;
				workshop.OnToolboxesForRoomChanged += SetDirty;
				workshop.OnCapacityChanged += SetDirty;
				workshop.OnWorkstationsChanged += OnWorkstationsChanged;
				// A null old list makes this a pure registration on every current workstation.
				OnWorkstationsChanged(null, workshop.Workstations);

				UpdateUI();
			}
		}

		private void UpdateUI()
		{
			if (workshop != null)
			{
				_efficiencyValue.s_text(LocaManager.FormatPercentFactor(workshop.DisplayedEfficiencyFactor));
				efficiencyBar.fillAmount = workshop.DisplayedEfficiencyFactor;

				// For example, 2.6 toolboxes with capacity 5 shows "3 / 5" with the bar at 0.52.
				_toolboxesValue.s_text(Mathf.RoundToInt(workshop.ToolboxesForRoom) + " / " + Mathf.RoundToInt(workshop.Capacity));
				toolboxesBar.fillAmount = workshop.ToolboxesForRoom / workshop.Capacity;

				UpdateWorkstations();
			}
		}

		public override void Close()
		{
			base.Close();
			if (workshop != null)
			{
				workshop.OnEfficiencyFactorChanged -= SetDirty;
				workshop.OnToolboxesForRoomChanged -= SetDirty;
				workshop.OnCapacityChanged -= SetDirty;
				workshop.OnWorkstationsChanged -= OnWorkstationsChanged;
				// A null new list unregisters the handlers from every workstation still held.
				OnWorkstationsChanged(workshop.Workstations, null);
			}
			// The panel destroys itself after unsubscribing, so it cannot be reopened.
			Destroy(gameObject);
		}
	}
}
