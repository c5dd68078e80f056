/*
 * Supports tutorial features on the client. On start it finds UI elements such as the outside and
 * dungeon minimap fades and the parent objects of the horde resource panels. The static helpers
 * resolve the TutorialManagerClient instance of the local player (OwnerClient.Myself) and answer
 * whether a tutorial flag is set or which object the dynamic tutorial marker points at, returning
 * false or null when that instance is missing.
 */
using System.Linq;
using UnityEngine;
using Seltalia.Shared;
namespace Seltalia.Client
{
	public class TutorialManagerClient : ManagerBehaviour<TutorialManagerClient>
	{
		 private GameObject gold;
		 private GameObject mana;
		 private GameObject bratlings;
		 private GameObject goblins;
		 private GameObject nagas;
		 private GameObject orcs;
		 private GameObject trolls;
		 private GameObject populationLimit;

		 private UIFade outsideMiniMap;
		 private UIFade dungeonMiniMap;
		 private UIFade resourcesPanel;
		
		protected override void EvilStart()
		{
			// Each search keeps the first UIFade whose children contain the minimap component, or
			// null if there is none.
			base.EvilStart();
			// find outside minimap
			outsideMiniMap = UIFade.All.Where(p => p.GetComponentInChildren<OutsideMiniMap>() != null).FirstOrDefault();
			// find dungeon minimap
			dungeonMiniMap = UIFade.All.Where(p => p.GetComponentInChildren<DungeonMiniMap>() != null).FirstOrDefault();
			// find player status panel for all types
			var statusEntries = FindObjectsOfType<PlayerStatsUpdaterHorde>();

			// Stores the parent object of each status entry by resource type; if two entries share
			// a type, the later one in the array wins.
			for (int i = 0; i < statusEntries.Length; i++)
			{
				switch (statusEntries[i].resourceType)
				{
					case PlayerStatsUpdaterHorde.ResourceType.Bratlings:
						bratlings = statusEntries[i].transform.parent.gameObject;
						break;
					case PlayerStatsUpdaterHorde.ResourceType.Goblins:
						goblins = statusEntries[i].transform.parent.gameObject;
						break;
					case PlayerStatsUpdaterHorde.ResourceType.Nagas:
						nagas = statusEntries[i].transform.parent.gameObject;
						break;
					case PlayerStatsUpdaterHorde.ResourceType.Orcs:
						orcs = statusEntries[i].transform.parent.gameObject;
						break;
					case PlayerStatsUpdaterHorde.ResourceType.Trolls:
						trolls = statusEntries[i].transform.parent.gameObject;
						break;
					case PlayerStatsUpdaterHorde.ResourceType.Gold:
						gold = statusEntries[i].transform.parent.gameObject;
						break;
					case PlayerStatsUpdaterHorde.ResourceType.Mana:
						mana = statusEntries[i].transform.parent.gameObject;
						break;
					case PlayerStatsUpdaterHorde.ResourceType.PopulationLimit:
						break;
				}
			}
		}

		[SynchFrom((ushort)40217)]
		private GameObject tutorialMarkerDynamicTarget;

		public GameObject TutorialMarkerDynamicTarget
		{
			get
			{
				return tutorialMarkerDynamicTarget;
			}
		}

		[SynchFrom((ushort)45552)]
		private string[] tutorialMarkerFlags;

		/// <summary>
		/// Exact string comparison against the local player's synced flags, returning false when
		/// there is no instance or no flag array.
		/// </summary>
		public static bool HasTutorialFlag(string flag)
		{
			TutorialManagerClient tmc = ManagerBehaviour<TutorialManagerClient>.GetInstance(OwnerClient.Myself);
			if (tmc == null || tmc.tutorialMarkerFlags == null)
			{
				return false;
			}
			for (int i = 0; i < tmc.tutorialMarkerFlags.Length; i++)
			{
				if (tmc.tutorialMarkerFlags[i] == flag)
				{
					return true;
				}
			}
			return false;
		}

		public static GameObject GetDynamicTarget()
		{
			// Returns null when the local player has no tutorial manager instance.
			TutorialManagerClient tmc = ManagerBehaviour<TutorialManagerClient>.GetInstance(OwnerClient.Myself);
			if (tmc == null)
			{
				return null;
			}
			return tmc.TutorialMarkerDynamicTarget;
		}

		[RPCTarget(true)]
		public void SetPanelActive(Shared.GUIPanelType type, bool active)
		{

		}
	}
}
