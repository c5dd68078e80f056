/*
 * The HUD registers itself as the static instance while enabled, so static Show and Hide reach
 * whichever HUD is active and do nothing when none is. Countdowns are cloned from an inactive
 * prototype and parented under the HUD.
 */
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The in-game HUD of a map: it holds the world-space widgets (reward countdowns) and is
	/// hidden while a cinematic runs.
	/// </summary>
	public class SceneUI : EvilBehaviour
	{
		public static SceneUI instance;

		[SerializeField] RewardCountdown rewardCountdownPrototype;
		[SerializeField] CanvasGroup canvasGroup;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			instance = this;
		}

		protected override void OnEvilDisable()
		{
			// Clears the static instance only if it still points here, so a newer HUD that is
			// already enabled stays registered.
			if (instance == this)
				instance = null;
			base.OnEvilDisable();
		}

		public RewardCountdown CreateRewardCountdown(RewardClient reward)
		{
			var countdown = Instantiate(rewardCountdownPrototype);
			countdown.transform.SetParent(transform, false);
			countdown.gameObject.SetActive(true);
			countdown.Init(reward);
			return countdown;
		}

		public static void Show()
		{
			SetVisible(true);
		}

		public static void Hide()
		{
			SetVisible(false);
		}

		static void SetVisible(bool visible)
		{
			if (instance == null || instance.canvasGroup == null)
				return;
			// Alpha alone would only make the HUD invisible; turning off interactable and
			// blocksRaycasts also keeps it from taking clicks meant for what lies behind it.
			instance.canvasGroup.alpha = visible ? 1f : 0f;
			instance.canvasGroup.interactable = visible;
			instance.canvasGroup.blocksRaycasts = visible;
		}
	}
}
