/*
 * Keeps a static list of enabled instances and, while enabled, a countdown created through
 * SceneUI; its RPC shows a localized amount as floating text above the object.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class RewardClient : EvilBehaviour
	{
		RewardCountdown countdown;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			CreateCountdown();

			All.Add(this);
		}

		protected override void OnEvilDisable()
		{
			All.Remove(this);

			// The bool cast uses Unity's destroyed-object check, so a countdown whose object is
			// already gone is not destroyed again.
			if(countdown != null && (bool)countdown.gameObject)
			{
				GameObject.Destroy(countdown.gameObject);
			}

			base.OnEvilDisable();
		}

		public static List<RewardClient> All = new List<RewardClient>();

		[SynchFrom(53041)]
		public float RewardAtServerTime { get; private set; }

		public void CreateCountdown()
		{
			// Skipped when a countdown exists or no SceneUI is present, so repeated calls create
			// at most one.
			if(countdown == null && SceneUI.instance != null)
			{
				countdown = SceneUI.instance.CreateRewardCountdown(this);
			}
		}

		[RPCTarget]
		public void PopupText(EntryP<Number> popupText, float number)
		{
			Vector3 popupTextLocation;
			Renderer renderer = GetComponent<Renderer>();
			if(renderer == null)
			{
				renderer = GetComponentInChildren<Renderer>();
			}
			if(renderer != null)
			{
				popupTextLocation = renderer.bounds.center;
				// A bounds center at y 2 with height 2 puts the text at 2 + 1 + 1 = 4.
				popupTextLocation.y += 0.5f * renderer.bounds.size.y + 1.0f; //place the text above the head
			}
			else
			{
				popupTextLocation = transform.position;
				popupTextLocation.y = popupTextLocation.y + 1.0f; //place the text above the head
			}
			// The number fills the "Amount" parameter of the localized entry.
			PopupTextPanel.CreatePopupText(popupTextLocation, LocaManager.GetDirect(popupText, "Amount", number.ToString()), 1.0f);
		}
	}
}
