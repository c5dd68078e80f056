/*
 * Ring menu item that dispatches global hotkeys by a type string derived in EvilStart from its
 * template's name. OnClick runs the press action for that type. KeyUp ends the held actions, which
 * are camera rotation and the forced in-scene labels, so the two work as a press and release pair.
 * Types without a case do nothing beyond the common click handling.
 */
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Internal.Client;
using System;

namespace Seltalia.Client
{
	class GlobalHotkeyItem : RingMenuItemClient
	{
		[SynchFrom(Synch.MenuHotkey.hotkeyId)] public string hotkeyType;

		float nextEvilLaughAllowed;

		public static System.Action OnMultiSelectNextUnit;

		protected override void EvilStart()
		{
			base.EvilStart();
			// Overwrites the synched value with the non-scene template's name after
			// StripEnd("Key"); the switch cases match against this string.
			hotkeyType = EntityReference.GetTemplate(this).NonSceneTemplate.name.StripEnd("Key");
		}

		public override void OnClick(RingMenuProviderClient provider)
		{
			HandleCommonClickStuff(provider);

			switch(hotkeyType) {
				case "InGameMenu":
					//Pause
					UtilsClient.PauseGame(!UtilsClient.IsPaused);
					break;
				case "ZoomToThroneRoom": {
					//Throne room
					var pos = ManagerBehaviour<PlayerStatsClient>.Instance.ThroneRoomPosition;
					// Pos.Zero is taken to mean there is no throne room position to move to.
					if(pos != Pos.Zero) {
						GodsCamera.instance.MoveCameraTo(pos.ToVector3Zero());
						
						// After moving the camera, it also selects the local player's throne room
						// in the dungeon input mode when both exist.
						DungeonInputMode dgmode = EvilInputManager.instance != null ? EvilInputManager.instance.Get<DungeonInputMode>() : null;
						if(dgmode != null) {
							var trc = ThroneRoomClient.GetInstance(OwnerClient.Myself);
							if(trc != null) dgmode.SelectedRoom = trc;
						}
					}
					break; }
				case "QuickSave":
					//Save game
					NetworkClient.Instance.DoSaveGame("quicksave");
					break;
				case "QuickLoad":
					//Load game
					UtilsClient.InGameQuickLoad();
					break;
				case "RotateCameraLeft":
					//Rotate
					if(ProfilerClient.Instance == null || !ProfilerClient.Instance.ShowProfiler) GodsCamera.instance.RotateCamera(-1);
					break;
				case "RotateCameraRight":
					//Rotate
					if(ProfilerClient.Instance == null || !ProfilerClient.Instance.ShowProfiler) GodsCamera.instance.RotateCamera(1);
					break;
				case "ViewInscene":
					SetViewInscene(true);
					break;
				case "OpenNotification":
					//Open last notification
					var log = EvilUI.Instance != null ? EvilUI.Instance.GetComponentInChildren<NotificationLog>() : null;
					if(log!=null) log.OpenLastNotification();
					break;
				case "DialogLog":
					EvilUI.Instance.OpenDialogLog();
					break;
				case "EvilLaughter":
					//Evil laughter
					if(Time.time<nextEvilLaughAllowed) return;
					REvilLaughterRingMenuItem.Laugh(Config.EvilLaughter);
					nextEvilLaughAllowed = Time.time+2;
					break;
				case "MultiSelectNextUnit":
					if(OnMultiSelectNextUnit!=null) OnMultiSelectNextUnit();
					break;
			}
		}

		public void KeyUp()
		{
			switch(hotkeyType) {
				case "RotateCameraLeft":
				case "RotateCameraRight":
					//Stop rotating
					GodsCamera.instance.RotateCamera(0);
					break;
				case "ViewInscene":
					SetViewInscene(false);
					break;
			}
		}

		public static void SetViewInscene(bool state)
		{
			// Forces floating names, health bars, thought bubbles and progress bars all on or all
			// off together.
			FloatingName.forceShow = state;
			HealthBar.forceShow = state;
			ThoughtBubble.forceShow = state;
			ProgressBar.forceShow = state;
		}
	}
}
