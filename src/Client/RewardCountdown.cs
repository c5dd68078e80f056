/*
 * Shows a minutes:seconds countdown placed in screen space above a reward's head. Init hooks the
 * reward's RendererWatcher visibility and culled-update callbacks and DeInit unhooks them; Init
 * calls DeInit first and disabling calls it too, so switching rewards leaves no old handlers
 * attached.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client {
	[UpdatePriority(-100)]
	public class RewardCountdown : EvilBehaviour {
		static CommonBonePositionOffset positionAboveHead = new CommonBonePositionOffset {
			bone = CommonBones.AboveHead,
			positionOffset = new Vector3(0f, 0.2f, 0f)
		};
		UpgradeToTMPro _text { get { return new UpgradeToTMPro(text); } }
		[SerializeField]
		UnityEngine.Object text;

		protected override void OnEvilEnable() {
			base.OnEvilEnable();
			if (text == null) {
				// Without an assigned text, the text object is taken from the children.
				text = UpgradeToTMPro.FromGameObjectChildren(gameObject).textObject;
			}
		}

		protected override void OnEvilDisable() {
			DeInit();
			base.OnEvilDisable();
		}

		[SerializeField]
		Vector3 delta = 41f * Vector3.up;
		RewardClient reward;
		public void Init(RewardClient rewardClient) {
			DeInit();
			reward = rewardClient;
			// Reuses a watcher among the reward's children, else gets or adds one on the reward;
			// DeInit looks it up the same way, so it unhooks from that watcher.
			var watcher = reward.GetComponentInChildren<RendererWatcher>();
			if (watcher == null) {
				watcher = reward.GetOrAddComponent<RendererWatcher>();
			}
			watcher.onBecameVisible += BecameVisible;
			watcher.onBecameInvisible += BecameInvisible;
			watcher.onEvilUpdateCulled += EvilUpdateCulled;
		}

		void DeInit() {
			if (reward != null) {
				var watcher = reward.GetComponentInChildren<RendererWatcher>();
				if (watcher != null) {
					watcher.onBecameVisible -= BecameVisible;
					watcher.onBecameInvisible -= BecameInvisible;
					watcher.onEvilUpdateCulled -= EvilUpdateCulled;
				}
				reward = null;
			}
		}

		void BecameVisible(RendererWatcher RendererWatcher) {
			_text.s_enabled(true);
		}

		void BecameInvisible(RendererWatcher RendererWatcher) {
			_text.s_enabled(false);
		}

		/// <summary>
		/// A negative RewardAtServerTime hides the text. Otherwise the seconds left are rounded and
		/// floored at 0, so 125.4 seconds show as 2:05, and the text is placed at the above-head
		/// GUI point plus delta.
		/// </summary>
		void EvilUpdateCulled(RendererWatcher RendererWatcher) {
			Profiler.BeginSample("RewardCountdown");
			try {
				bool useDynamicOffset;
				if (reward.RewardAtServerTime < 0) {
					_text.s_enabled(false);
					return;
				}
				_text.s_enabled(true);
				Vector3 screenPos = positionAboveHead.GetPosition(reward.gameObject, CommonBones.None).WorldToGUIPoint(out useDynamicOffset) + delta;
				int secondsLeft = Mathf.Max(Mathf.RoundToInt(reward.RewardAtServerTime - ServerTime.time), 0);
				_text.s_text(secondsLeft / 60 + ":" + (secondsLeft % 60).ToString("D2"));
				transform.GetComponent<RectTransform>().anchoredPosition = screenPos;
			}
			finally {
				Profiler.EndSample();
			}
		}
	}
}
