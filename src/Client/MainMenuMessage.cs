/*
 * Shows the newest chat message on the main menu and fades it out timeOut seconds after it
 * arrives. Enabling clears the text and subscribes to chat and config-reload events; disabling
 * unsubscribes. The config's quick-game notification flag decides whether ChatManager is
 * initialized and updated each frame.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class MainMenuMessage : EvilBehaviour, IEvilUpdate
	{
		[SerializeField]
		private UnityEngine.Object message;

		[SerializeField]
		private float timeOut = 5;

		private float nextTimeOut;
		private bool fadeOut = false;

		void IEvilUpdate.EvilUpdate()
		{
			if (Config.ShowQuickgameNotification)
			{
				ChatManager.DoUpdate();
			}
			if (!fadeOut && Time.realtimeSinceStartup >= nextTimeOut)
			{
				// Fades to transparent over one second, once per message, because fadeOut blocks
				// repeats. With a timeOut of 5, a message arriving at 10 s starts fading at 15 s.
				_message.CrossFadeAlpha(0.0f, 1.0f, true);
				fadeOut = true;
			}
		}

		private UpgradeToTMPro _message
		{
			get { return new UpgradeToTMPro(message); }
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable () ;
			
			_message.s_text(string.Empty);
			ChatManager.OnNewChatMessage += NewChatMessage;
			Config.OnAfterConfigReloadClient += OnAfterConfigReload;

			OnAfterConfigReload();
		}

		protected override void OnEvilDisable()
		{
			ChatManager.OnNewChatMessage -= NewChatMessage;
			Config.OnAfterConfigReloadClient -= OnAfterConfigReload;

			base.OnEvilDisable();
		}

		private void OnAfterConfigReload()
		{
			if (Config.ShowQuickgameNotification)
			{
				ChatManager.Init();
			}
			else
			{
				ChatManager.DeInit();
			}
		}

		public void NewChatMessage(ChatLine chatLine)
		{
			_message.s_text(chatLine.Message);
			_message.CrossFadeAlpha(1.0f, 0.0f, true);

			nextTimeOut = Time.realtimeSinceStartup + timeOut;
			fadeOut = false;
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
