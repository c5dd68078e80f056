/*
 * Ends a unit when its Energy runs out: on first creation it subscribes to the out-of-energy
 * event, and the handler either calls World.Destroy on this component or kills the unit through
 * its Combat.
 */
using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	[EvilRequireComponent (typeof(Energy))]
	public class KillUnitWhenOutOfEnergy : IComponent, IComponentCreationCallback, IValidatableObject
	{
		public Entity Entity { get; private set; }

		[Persist]
		bool destroyInsteadOfKill;

		public void OnEndCreate (bool isNewCreated)
		{
			// The subscription is made only when isNewCreated is true.
			if (isNewCreated) {
				Entity.Energy.OnOutOfEnergy.Register(OutOfEnergy);
			}
		}

		void OutOfEnergy ()
		{
			// Without a Combat component there is nothing to kill, so the destroy path also serves
			// as the fallback.
			if (destroyInsteadOfKill || Entity.Combat == null) {
				World.Destroy (this);
			} else {
				Entity.Combat.Kill ();
			}
		}
	}
}
