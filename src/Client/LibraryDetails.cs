/*
 * Details panel for a LibraryClient room. It shows efficiency as percent text and a bar, stored
 * mana against capacity as text and a bar, and the base container's workstation list. Init
 * subscribes to the library's efficiency, mana, capacity and workstation events; most of these
 * only mark the panel dirty, so EvilUpdate redraws once. Close removes the same handlers and
 * destroys the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class LibraryDetails : WorkstationDetailsContainer, IEvilUpdate
	{
		[SerializeField]
		private Object efficiencyValue;

		[SerializeField]
		private Image efficiencyBar;

		[SerializeField]
		private Object manaValue;

		[SerializeField]
		private Image manaBar;

		private LibraryClient library;

		void IEvilUpdate.EvilUpdate()
		{
			if (dirty)
			{
				dirty = false;
				UpdateUI();
			}
		}


		private UpgradeToTMPro _efficiencyValue
		{
			get { return new UpgradeToTMPro(efficiencyValue); }
		}

		private UpgradeToTMPro _manaValue
		{
			get { return new UpgradeToTMPro(manaValue); }
		}

		protected override RoomWithWorkstationsClient Room
		{
			get { return library; }
		}

		protected override WorkstationClient[] Workstations
		{
			get { return library != null ? library.Workstations : null; }
		}


		public override void Init(GameObject go)
		{
			library = go.GetComponent<LibraryClient>();
			base.Init(go);

			if (library != null)
			{
				library.OnEfficiencyFactorChanged += SetDirty;
				library.OnStoredManaChanged += SetDirty;
				library.OnCapacityChanged += SetDirty;
				library.OnWorkstationsChanged += OnWorkstationsChanged;
				// Registers the current workstations as new, mirroring the removal in Close.
				OnWorkstationsChanged(null, library.Workstations);
				UpdateUI();
			}
		}

		private void UpdateUI()
		{
			if (library != null)
			{
				_efficiencyValue.s_text(LocaManager.FormatPercentFactor(library.DisplayedEfficiencyFactor));
				efficiencyBar.fillAmount = library.DisplayedEfficiencyFactor;

				// The label rounds both values, so 37.6 of 100 shows "38 / 100", while the bar
				// below gets the unrounded ratio 0.376.
				_manaValue.s_text(Mathf.RoundToInt(library.StoredMana) + " / " + Mathf.RoundToInt(library.Capacity));
				manaBar.fillAmount = library.StoredMana / library.Capacity;

				UpdateWorkstations();
			}
		}
		
		public override void Close()
		{
			base.Close();
			if (library != null)
			{
				library.OnEfficiencyFactorChanged -= SetDirty;
				library.OnStoredManaChanged -= SetDirty;
				library.OnCapacityChanged -= SetDirty;
				library.OnWorkstationsChanged -= OnWorkstationsChanged;
				OnWorkstationsChanged(library.Workstations, null);
			}

			GameObject.Destroy(this.gameObject);
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
