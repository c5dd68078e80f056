/*
 * Creates one ThoughtBubble for each enabled ThoughtBubbleProvider and destroys it when that
 * provider disables, tracking them in a dictionary keyed by provider. It also spawns one-shot
 * bubbles on request and loads the activity sprite table at start.
 */
using Seltalia.Shared;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Client {


	public class ThoughtBubblePanel : EvilBehaviour {
		[SerializeField]
		private ThoughtBubble thoughtBubblePrototype;
		[SerializeField]
		private ThoughtBubbleOnce thoughtBubbleOncePrototype;
		[SerializeField]
		[EnumCollection(typeof(ActivityTypeEn))]
		private EvilUIConstants.SpriteCollection thoughtSprites;

		private Dictionary<ThoughtBubbleProvider, ThoughtBubble> thoughtBubbles = new Dictionary<ThoughtBubbleProvider, ThoughtBubble>();


		protected override void OnEvilEnable() { 
			base.OnEvilEnable();

			// Hides the prototypes so the templates themselves never show. Their clones start
			// inactive, so Init runs before activation wires the bubble up.
			thoughtBubblePrototype.gameObject.SetActive(false);
			if (thoughtBubbleOncePrototype != null) {
				thoughtBubbleOncePrototype.gameObject.SetActive(false);
			}
			thoughtBubbles.Clear();
			
			// Providers that were enabled before the panel get bubbles now, and the subscription
			// that follows covers the ones enabled later.
			for (int i = 0; i < ThoughtBubbleProvider.All.Count; i++) {
				ProviderEnabled(ThoughtBubbleProvider.All[i]);
			}

			ThoughtBubbleProvider.OnProviderEnabled += ProviderEnabled;
			ThoughtBubbleProvider.OnShowBubbleOnce += ShowBubbleOnce;
		}


		protected override void OnEvilDisable() {
			ThoughtBubbleProvider.OnProviderEnabled -= ProviderEnabled;
			ThoughtBubbleProvider.OnShowBubbleOnce -= ShowBubbleOnce;

			// The keys are copied to an array because ProviderDisabled removes entries from the
			// dictionary while the loop runs.
			ThoughtBubbleProvider[] allProviders = thoughtBubbles.Keys.ToArray();
			for (int i = 0; i < allProviders.Length; i++) {
				ProviderDisabled(allProviders[i]);
			}
			thoughtBubbles.Clear();

			base.OnEvilDisable();
		}


		protected override void EvilStart() {
			base.EvilStart();

			ThoughtBubble.LoadSprites(thoughtSprites.Values);
		}


		private void ProviderEnabled(ThoughtBubbleProvider provider) {
			// Removes any existing bubble for this provider first, so Dictionary.Add does not
			// throw on a duplicate key.
			ProviderDisabled(provider, false);

			ThoughtBubble thoughtBubble = Instantiate(thoughtBubblePrototype);
			thoughtBubble.name = provider.name + "_ThoughtBubble";
			thoughtBubble.transform.SetParent(transform, false);
			thoughtBubble.Init(provider);

			thoughtBubble.gameObject.SetActive(true);
			thoughtBubbles.Add(provider, thoughtBubble);
			provider.OnProviderDisabled += ProviderDisabled;
		}


		private void ProviderDisabled(ThoughtBubbleProvider provider) {
			ProviderDisabled(provider, true);
		}


		private void ProviderDisabled(ThoughtBubbleProvider provider, bool unregister) {
			if (unregister && provider != null) {
				provider.OnProviderDisabled -= ProviderDisabled;
			}

			ThoughtBubble narrationBubble;
			if (thoughtBubbles.TryGetValue(provider, out narrationBubble)) {
				if (narrationBubble != null) {
					Destroy(narrationBubble.gameObject);
				}
				thoughtBubbles.Remove(provider);
			}
		}

		
		private void ShowBubbleOnce(GameObject target, string bubbleIcon) {
			if(thoughtBubbleOncePrototype != null) {
				ThoughtBubbleOnce newBubble = Instantiate(thoughtBubbleOncePrototype);
				newBubble.transform.SetParent(transform, false);

				// The icon is loaded by name, and the new object destroys itself after its timed
				// cycle.
				newBubble.activityIcon.sprite = EvilUI.LoadSprite(bubbleIcon);
				newBubble.bubbleTarget = target;
				newBubble.gameObject.SetActive(true);
			}
		}
	}
}
