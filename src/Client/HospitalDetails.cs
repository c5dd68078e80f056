/*
 * Details panel for a room with workstations that shows its efficiency, bed occupancy and the
 * shrines working in it. Init binds the room, subscribes to its efficiency and workstation changes
 * and draws once. Efficiency changes only set a dirty flag, which the next EvilUpdate turns into a
 * single UpdateUI. Only workstations carrying an EvilShrineClient are handed to the base class,
 * and each one's outcome icon and progress come from the unit it is currently resurrecting. Close
 * reverses the subscriptions and destroys the panel.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class HospitalDetails : WorkstationDetailsContainer, IEvilUpdate
	{
		[SerializeField]
		private Object efficiencyValue;
		[SerializeField]
		private Image efficiencyBar;
		[SerializeField]
		private Object bedsValue;
		[SerializeField]
		private Image bedsBar;

		private RoomWithWorkstationsClient hospital;

		/// <summary>
		/// Merges several change events between updates into one redraw.
		/// </summary>
		void IEvilUpdate.EvilUpdate ()
		{
			if (dirty) {
				dirty = false;
				UpdateUI ();
			}
		}

		private UpgradeToTMPro _efficiencyValue {
			get {
				return new UpgradeToTMPro (efficiencyValue);
			}
		}

		private UpgradeToTMPro _bedsValue {
			get {
				return new UpgradeToTMPro (bedsValue);
			}
		}

		protected override RoomWithWorkstationsClient Room {
			get {
				return hospital;
			}
		}

		protected override WorkstationClient[] Workstations {
			get {
				// Null when there is no room or the room has no workstation array; otherwise only
				// the shrines.
				return hospital == null ? null : hospital.Workstations == null ? null : hospital.Workstations.Where (w => w.GetComponent<EvilShrineClient> () != null).ToArray ();
			}
		}

		public override void Init (GameObject go)
		{
			// Looked up before base.Init, so the Room and Workstations overrides already return
			// this room from that call on.
			hospital = go.GetComponent<RoomWithWorkstationsClient> ();
			base.Init (go);

			if (hospital != null) {
				hospital.OnEfficiencyFactorChanged += SetDirty;
				hospital.OnWorkstationsChanged += OnWorkstationsChanged;
				// Passing null as the old list and the current list as the new one registers every
				// existing workstation; Close does the reverse.
				OnWorkstationsChanged (null, hospital.Workstations);
				UpdateUI ();
			}
		}

		protected override bool IsProducing (WorkstationClient workstation)
		{
			if (workstation != null) {
				var shrine = workstation.GetComponent<EvilShrineClient> ();
				if (shrine != null) {
					// A shrine counts as producing only while it has a unit to resurrect.
					return shrine.CurrentlyResurrecting != null;
				}
			}
			return false;
		}

		protected override Sprite GetOutcomeSprite (WorkstationClient workstation)
		{
			if (workstation != null) {
				var shrine = workstation.GetComponent<EvilShrineClient> ();
				if (shrine != null) {
					if (shrine.CurrentlyResurrecting != null) {
						var unit = shrine.CurrentlyResurrecting.GetComponent<UnitClient> ();
						if (unit != null) {
							return unit.iconSmall;
						}
					}
				}
			}
			return null;
		}

		protected override void UpdateOutcomeProgress (UpdateableImage image, WorkstationClient workstation)
		{
			if (workstation != null) {
				var shrine = workstation.GetComponent<EvilShrineClient> ();
				if (shrine != null) {
					if (shrine.CurrentlyResurrecting != null) {
						image.fillAmount = shrine.Progress;
						return;
					}
				}
			}
			// Zero for anything that is not an active shrine.
			image.fillAmount = 0;
		}

		private void UpdateUI ()
		{
			if (hospital) {
				_efficiencyValue.s_text (LocaManager.FormatPercentFactor (hospital.DisplayedEfficiencyFactor));
				efficiencyBar.fillAmount = hospital.DisplayedEfficiencyFactor;

				// x sums occupied slots and y the slot capacity over workstations with a
				// BedGimmickClient; e.g. 3 units in beds with 8 slots in total give "3 / 8" and a
				// fill of 0.375, and a room with no beds gives a fill of 0.
				int x = 0;
				int y = 0;
				for (int i = 0; i < hospital.Workstations.Length; i++) {
					var workstation = hospital.Workstations [i];
					if (workstation != null && workstation.GetComponent<BedGimmickClient>() != null) {
						x += workstation.WorkingUnits.Length;
						y += workstation.maxWorkingUnits;
					}
				}
				_bedsValue.s_text (x.ToString () + " / " + y.ToString ());
				bedsBar.fillAmount = y > 0 ? (float)x / (float)y : 0f;

				UpdateWorkstations ();
			}
		}

		public override void Close ()
		{
			base.Close ();

			if (hospital) {
				hospital.OnEfficiencyFactorChanged -= SetDirty;
				hospital.OnWorkstationsChanged -= OnWorkstationsChanged;
				OnWorkstationsChanged (hospital.Workstations, null);
			}
			// The panel destroys itself on close.
			Destroy (gameObject);
		}
	}
}
