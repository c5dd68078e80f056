using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	/// <summary>
	/// Keeps the background centred horizontally when it is wider than its parent.
	/// </summary>
	public class MainMenuBackground : EvilBehaviour, IEvilUpdate
	{
		private RectTransform rectTransform;
		[SerializeField]
		private RectTransform parent;

		void IEvilUpdate.EvilUpdate()
		{
			var diff = parent.sizeDelta.x - rectTransform.sizeDelta.x;

			// Example: parent 1920 wide, background 2400 wide gives diff -480 and x = -240;
			// parent 2400 and background 1920 gives diff 480, so no offset.
			rectTransform.anchoredPosition = new Vector2(diff < 0.0f ? 0.5f * diff : 0.0f, 0.0f);
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			rectTransform = GetComponent<RectTransform>();
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
