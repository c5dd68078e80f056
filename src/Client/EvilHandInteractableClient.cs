/*
 * Client component whose FireClicked notifies subscribers, passes the click to
 * REvilHandInteractable.Click, then optionally slaps the local hand.
 */
using System;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client {
	[RPCTarget]
	public class EvilHandInteractableClient : EvilBehaviour {
		[SynchFrom(49479)] bool rightClick = false;
		
		[SerializeField] bool playHandSlapOnClick = false;
		
		public bool DisabledFromClient = false;
		
		public event Action OnEvilHandInteractableBeforeServer;
		
		

		public bool RightClick { get { return rightClick; } }

		/// <summary>
		/// Subscribers run first so state they update is current before the click is passed on.
		/// </summary>
		public void FireClicked() {
			// Hack: some Entities need to be updated before EvilHandInteractable happens
			if(OnEvilHandInteractableBeforeServer!=null)
				OnEvilHandInteractableBeforeServer();
			REvilHandInteractable.Click(this);
			if(playHandSlapOnClick)
				EvilHand.MyHand.Slap();
		}
	}
}
