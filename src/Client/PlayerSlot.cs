using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;
using static Seltalia.Shared.NetworkShared;

namespace Seltalia.Client
{
	/// <summary>
	/// One slot of the multiplayer lobby: the player's name, faction, colour and readiness; the
	/// host sees a kick button on the other players' slots.
	/// </summary>
	public class PlayerSlot : EvilBehaviour
	{
		[SerializeField] Object playerName;
		[SerializeField] Image faction;
		[SerializeField] Image color;
		[SerializeField] GameObject ready;
		[SerializeField] GameObject host;
		[SerializeField] GameObject kickButton;

		/// <summary>Shows an empty slot.</summary>
		public void Reset()
		{
			new UpgradeToTMPro(playerName).s_text(string.Empty);
			if (faction != null)
				faction.gameObject.SetActive(false);
			if (color != null)
				color.gameObject.SetActive(false);
			SetActive(ready, false);
			SetActive(host, false);
			SetActive(kickButton, false);
		}

		/// <summary>Shows the player; isHost says whether the local player hosts and may kick.</summary>
		public void SetPlayer(PlayerInfo info, bool isHost)
		{
			new UpgradeToTMPro(playerName).s_text(info.PlayerName);
			if (faction != null)
			{
				faction.gameObject.SetActive(true);
				faction.sprite = ConstantsClient.GetFactionIcon(info.Faction);
			}
			if (color != null)
			{
				color.gameObject.SetActive(true);
				color.color = ConstantsClient.GetPlayerColor(info.Faction, info.ColorIndex);
			}
			SetActive(ready, info.IsReadyInLobby);
			SetActive(host, info.IsHostingPlayer);
			SetActive(kickButton, isHost && !info.IsHostingPlayer);
		}

		static void SetActive(GameObject go, bool active)
		{
			if (go != null)
				go.SetActive(active);
		}
	}
}
