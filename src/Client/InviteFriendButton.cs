/*
 * Button that opens the platform's friend invite. It hides itself when the platform cannot invite.
 * When a network client exists, it also hides unless a master server is used and the local player
 * is the hosting player, and it follows player slot changes to update that.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Seltalia.Internal.Client;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class InviteFriendButton : EvilBehaviour, IPointerClickHandler
	{
		void IPointerClickHandler.OnPointerClick (PointerEventData eventData)
		{
			GlobalPlatformManager.InviteFriend ();
		}

		protected override void OnEvilEnable ()
		{
			base.OnEvilEnable ();

			if ( GlobalPlatformManager.CanInviteFriend () ) {
				if ( NetworkClient.Instance != null ) {
					NetworkClient.Instance.PlayerSlotsChanged += UpdateHostingPlayer;
					// Sets the initial visibility before any slot change arrives.
					UpdateHostingPlayer ();

					if ( !NetworkClient.Instance.UseMasterServer ) {
						gameObject.SetActive ( false );
					}
				}
			} else {
				gameObject.SetActive ( false );
			}
		}

		protected override void OnEvilDisable ()
		{
			base.OnEvilDisable ();
			if ( NetworkClient.Instance != null ) {
				NetworkClient.Instance.PlayerSlotsChanged -= UpdateHostingPlayer;
			}
		}

		private void UpdateHostingPlayer ()
		{
			// Shows the button for the hosting player only.
			gameObject.SetActive ( NetworkClient.Instance != null && NetworkClient.Instance.LocalPlayer != null && NetworkClient.Instance.LocalPlayer.IsHostingPlayer );
		}
	}
}
