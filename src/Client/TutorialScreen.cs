/*
 * Opens a full-screen tutorial page keyed by a screen name and pauses the game while it is open.
 * The title and description come from localization ids built from that name, and the sprite is
 * loaded under the same name. Closing it, by Escape or Close, destroys the page and unpauses the
 * game. Its toggle writes the hint setting to config and reloads it.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class TutorialScreen : FullScreenMenu
	{
		[SerializeField]
		private Object title;
		[SerializeField]
		private Object description;
		[SerializeField]
		private Image image;
		[SerializeField]
		private Toggle showHintsToggle;
		
		private UpgradeToTMPro _title
		{
			get { return new UpgradeToTMPro (title); }
		}
		
		private UpgradeToTMPro _description
		{
			get { return new UpgradeToTMPro (description); }
		}
		
		public static void ShowScreen (string screen)
		{
			TutorialScreen prefab = Resources.Load<TutorialScreen> ("TutorialScreen");
			if (prefab != null && EvilUI.Instance != null) {
				TutorialScreen screenInstance = Instantiate (prefab);
				screenInstance.name = screen;
				
				// For a screen named "intro" the ids are "intro_title" and "intro_desc".
				screenInstance._title.s_text(LocaManager.Get(new Entry() { id = string.Format("{0}_title", screen) }));
				screenInstance._description.s_text(LocaManager.Get(new Entry() { id = string.Format("{0}_desc", screen) }));
				screenInstance.image.sprite = EvilUI.LoadSprite (screen);
				// With no sprite for this screen the image is disabled.
				if (screenInstance.image.sprite == null) {
					screenInstance.image.enabled = false;
				}
				screenInstance.transform.SetParent(EvilUI.Instance.transform, false);
				if (screenInstance.showHintsToggle != null) {
					// The toggle means "no more hints", so it shows the inverse of
					// Config.ShowHints, and ToggleHints inverts it back.
					screenInstance.showHintsToggle.isOn = !Config.ShowHints;
				}
				UtilsClient.PauseGame(true, false);
			}
		}
		
		public override InputResult HandleKeyDown (KeyCode key)
		{
			if (key == KeyCode.Escape) {
				Close ();
				return InputResult.Completed;
			}
        	return base.HandleKeyDown (key);
    	}
		
		public void ToggleHints (bool noMoreHints)
		{
			Config.ShowHints = !noMoreHints;
			Config.WriteConfig ();
			Config.ReloadConfig ();
			RNetworkServer.ReloadConfig ();
		}
		
		public void Close ()
		{
			UnityEngine.Object.Destroy (gameObject);
			UtilsClient.PauseGame(false, false);
		}
	}
}
