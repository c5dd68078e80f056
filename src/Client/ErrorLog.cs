using System;
using Seltalia.Client;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client{
	/// <summary>
	/// General logging class to notify the user of errors (eg. bad input, can't do right now that sort of thing).
	/// </summary>
	public class ErrorLog : EvilBehaviour {

		static ErrorLog instance;

		protected override void OnEvilEnable() {
			base.OnEvilEnable();

			// Only one enabled ErrorLog may exist, because Notify sends everything through this
			// single static instance.
			global::LoggingBase<UnityEngine.Object>.Assert(instance == null);
			instance = this;
		}

		protected override void OnEvilDisable() {
			base.OnEvilDisable();

			global::LoggingBase<UnityEngine.Object>.Assert(instance == this);
			instance = null;
		}



		/// <summary>
		/// While no ErrorLog is enabled, notifications are dropped silently.
		/// </summary>
		[RPCTarget(true)]
		public static void Notify(LocaManager.Translation text)
		{
			if(instance!=null)
			{
				instance.AddNotification(LocaManager.Get(text));
			}
		}

		void AddNotification(string text)
		{
			ChatManager.AddNotificationMessage(text);
			// Every notification also plays the "ui_invalid" sound.
			SoundManager.PlaySound(null, "ui_invalid");
		}
	}
}
