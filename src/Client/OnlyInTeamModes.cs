/*
 * Shows its GameObject only while the network client's current mode is TeamDeathmatch or
 * TeamDomination, and hides it when there is no network client. The check runs on each enable.
 */
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class OnlyInTeamModes : EvilBehaviour
	{
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			if (NetworkClient.Instance != null)
			{
				gameObject.SetActive(NetworkClient.Instance.CurrentGameMode == GameMode.TeamDeathmatch || NetworkClient.Instance.CurrentGameMode == GameMode.TeamDomination);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
	}
}
