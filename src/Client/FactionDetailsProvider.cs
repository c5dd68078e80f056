/*
 * Chooses the details prefab by the local player's current faction. Demon and Undead get their own
 * prefabs. Any other faction, or a missing player stats manager, falls back to the inherited
 * detailsPrefab.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class FactionDetailsProvider : DetailsProvider
	{
		[SerializeField]
		public GameObject demonDetails;

		[SerializeField]
		public GameObject undeadDetails;

		public override GameObject DetailsPrefab
		{
			get
			{
				var playerStats = ManagerBehaviour<PlayerStatsClient>.Instance;
				if( playerStats != null )
				{
					switch( playerStats.CurrentFaction )
					{
						case PlayerFaction.Demon:
							return demonDetails;

						case PlayerFaction.Undead:
							return undeadDetails;
					}
				}
				return detailsPrefab;
			}
		}
	}
}
