/*
 * Returns a pooled effect to the pool once none of its particle systems is alive. Claiming it from
 * the pool or starting it restarts the check, and releasing it stops the check.
 */
using UnityEngine;

namespace Seltalia.Client
{
	[UpdateSpread(60)]
    public class AutoDestroy : EvilBehaviour, IPoolLifetime, IEvilUpdate
	{
		ParticleSystem[] ps;
		int currentIndex ;
		public bool ignoreLooped = false;

		/// <summary>
		/// The scan resumes at currentIndex and stops at the first system still alive, so later
		/// ticks skip the ones already finished. Destroyed systems, and looped ones when
		/// ignoreLooped is set, count as finished. With no systems, the effect is released on the
		/// first tick.
		/// </summary>
		void IEvilUpdate.EvilUpdate ()
		{
			for(;currentIndex < ps.Length; currentIndex++)
			{
				if(!ps[currentIndex]) // could be already destroyed
					continue;
				if(ps[currentIndex].loop && ignoreLooped)
					continue;
				if(ps[currentIndex].IsAlive(false))
					return;
			}
			this.StopDestroyTimer();
			Globals.ReleaseEffect(gameObject, EffectPool.ReleaseOptions.Default);
		}

		void IPoolLifetime.OnPoolClaim(Component template)
		{
			this.StartDestroyTimer ();
		}
		
		void IPoolLifetime.OnPoolRelease(ref float destroyTime)
		{
			this.StopDestroyTimer();
		}
		
		protected override void EvilStart()
		{
			base.EvilStart ();
			// Collected once, so particle systems added later are never checked.
			ps = GetComponentsInChildren<ParticleSystem>();
			this.StartDestroyTimer ();
		}

		void StartDestroyTimer()
		{
			this.currentIndex = 0;
			this.RegisterUpdate ();
		}

		void StopDestroyTimer()
		{
			this.UnregisterUpdate ();
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
