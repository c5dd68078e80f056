/*
 * Measures how long the local player has gone without a reported action and reports idle time
 * through RIdleManager.Idled at growing intervals; ResetIdleForOwner restarts the count.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class IdleManagerClient : ManagerBehaviour<IdleManagerClient>, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		void IEvilUpdate.EvilUpdate()
		{
			float time = Time.time - lastAction;

			// Every 10 Seconds after the initial 10
			if (time > (idle * 10))
			{
				idle++;
				RIdleManager.Idled(time, hasDoneAnything);
			}
		}

		private bool hasDoneAnything = false;
		private float lastAction = 0f;
		private int idle = 1;

		protected override void EvilStart()
		{
			base.EvilStart();
			ResetIdle();
		}

		public static void ResetIdle() { ResetIdleForOwner(OwnerClient.Myself); }
		public static void ResetIdleForOwner(OwnerEn owner)
		{
			var man = GetInstance(owner);
			if (man != null)
			{
				man.lastAction = Time.time;
				man.idle = 1;
				man.hasDoneAnything = true;
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
