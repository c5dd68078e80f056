using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The campaign map's panel for the selected mission: its title and description for the
	/// chosen faction, the faction choice where the mission offers one, and the start.
	/// </summary>
	public class MissionPreview : EvilBehaviour
	{
		static MissionPreview instance;

		[SerializeField] Object titleLabel;
		[SerializeField] Object descriptionLabel;
		[SerializeField] GameObject factionChoice;

		MissionSelectButton mission;
		PlayerFaction faction = PlayerFaction.Any;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			instance = this;
		}

		protected override void OnEvilDisable()
		{
			if (instance == this)
				instance = null;
			base.OnEvilDisable();
		}

		/// <summary>Shows the mission; factionSelectable offers the faction choice.</summary>
		public static void SelectMission(MissionSelectButton mission, bool factionSelectable)
		{
			if (instance == null)
				return;
			instance.mission = mission;
			if (instance.factionChoice != null)
				instance.factionChoice.SetActive(factionSelectable);
			instance.Refresh();
		}

		public static void SelectFaction(PlayerFaction faction)
		{
			if (instance == null)
				return;
			instance.faction = faction;
			instance.Refresh();
		}

		void Refresh()
		{
			if (mission == null)
				return;
			new UpgradeToTMPro(titleLabel).s_text(LocaManager.Get(mission.MapTitle(faction)));
			new UpgradeToTMPro(descriptionLabel).s_text(LocaManager.Get(mission.MapDescription(faction)));
		}

		/// <summary>Starts the selected mission with the selected faction (the start button).</summary>
		public void StartMission()
		{
			if (mission == null || NetworkClient.Instance == null)
				return;
			var scene = mission.Scene;
			RNetworkServer.SetScene(scene, GameMode.SinglePlayer);
			RNetworkServer.SetFaction(NetworkClient.Instance.LocalPlayerUniqueID, faction, UtilsClient.GetAvailableFactions());
			LoadingManager.StartGame(scene);
		}
	}
}
