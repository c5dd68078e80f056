/*
 * Moves a projectile each update toward either a synched transform or a synched ground position,
 * keeping it 1 unit above the ground. It plays the impact effect once when it arrives.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[RPCTarget]
	public class ProjectileClient : EvilBehaviour, IEvilUpdate
	{
		[System.NonSerialized, SynchFrom(SynchFromType.Transform)] Transform targetLocation;
		[System.NonSerialized, SynchFrom] Pos targetPosition;
		[System.NonSerialized, SynchFrom] float speed;
		[System.NonSerialized, SynchFrom] ProjectileEffects effectOnImpact;

		bool alreadyExploded = false;

		//Local Effect

		[SerializeField]
		ParticleSystem effectImpact;


		void IEvilUpdate.EvilUpdate()
		{
			if(alreadyExploded) return;

			var tar = target;
			// Arrival uses the squared 2D distance: below 0.00001 means within about 0.0032 units
			// horizontally, so height is ignored.
			if(transform.position.Distance2DSq(tar) < 0.00001f) Kaboom();
			else {
				tar = Grounded(tar);
				transform.position = Grounded(Vector3.MoveTowards(transform.position, tar, speed*Time.deltaTime));
				transform.LookAt(tar);
			}
		}


		/// <summary>
		/// A synched transform, when set, takes precedence over the fixed position, so a moving
		/// target is followed.
		/// </summary>
		Vector3 target => targetLocation!=null ? targetLocation.position : targetPosition.ToVector3Ground();


		Vector3 Grounded(Vector3 v)
		{
			v = Picking.GetGroundPosition(v);
			v.y += 1; //Default environment offset
			return v;
		}

		void Kaboom()
		{
			// Setting alreadyExploded makes the impact run only once and stops EvilUpdate from
			// moving the projectile afterwards.
			if(alreadyExploded) return;
			alreadyExploded = true;

			switch(effectOnImpact) {
				case ProjectileEffects.Hot:
					if(effectImpact!=null) Instantiate(effectImpact, transform.position, transform.rotation);
					break;
				case ProjectileEffects.Uxo:
					break;
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
