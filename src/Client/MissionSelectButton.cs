using System.Linq;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A mission on the campaign map: available once the server lists its scene and every mission
	/// it depends on is won; completed once it is in the campaign progress.
	/// </summary>
	public class MissionSelectButton : EvilBehaviour
	{
		[SerializeField] protected string sceneName;
		[SerializeField] LocaSerializable missionTitle;
		[SerializeField] LocaSerializable missionDescription;
		[SerializeField] GameObject highlight;

		/// <summary>The scene as the server lists it; default when it does not.</summary>
		public SceneInfo Scene
		{
			get
			{
				if (NetworkClient.Instance == null)
					return default(SceneInfo);
				return NetworkClient.Instance.AvailableScenes.FirstOrDefault(s => s.SceneName == sceneName);
			}
		}

		public virtual LocaSerializable MapTitle(PlayerFaction selectedFaction)
		{
			return missionTitle;
		}

		public virtual LocaSerializable MapDescription(PlayerFaction selectedFaction)
		{
			return missionDescription;
		}

		public bool IsMissionAvailable()
		{
			var scene = Scene;
			if (scene.SceneName == null || !GlobalDlcManager.IsSceneAvailable(scene))
				return false;
			if (scene.UnlockDependencies != null)
				foreach (var dependency in scene.UnlockDependencies)
					if (!Config.IsInCampaignProgress(scene.Campaign, dependency))
						return false;
			return true;
		}

		public bool IsMissionCompleted()
		{
			var scene = Scene;
			return scene.SceneName != null && Config.IsInCampaignProgress(scene.Campaign, sceneName);
		}

		/// <summary>Marks the mission the player should play next.</summary>
		public void Highlight()
		{
			if (highlight != null)
				highlight.SetActive(true);
		}

		/// <summary>Shows the mission in the preview, with the faction the map gives.</summary>
		public virtual void SelectMission()
		{
			MissionPreview.SelectMission(this, false);
			MissionPreview.SelectFaction(Scene.ForceFaction);
		}
	}
}
