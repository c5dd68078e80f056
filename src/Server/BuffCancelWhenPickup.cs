/*
 * Ties a buff's targets to their pickup events, so picking a target up takes it out of the buff.
 * On first creation it subscribes to the buff's add-target and remove-target events and hooks
 * every target already present. Each target with a Pickup gets a handler that calls RemoveTarget
 * on the buff.
 */
using Seltalia.Server;
using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System.Linq;

namespace Seltalia.Server
{
	/// <summary>
	/// Removes a target from the buff as soon as that target gets picked up.
	/// </summary>
	[EvilRequireComponent(typeof(Buff))]
	public class BuffCancelWhenPickup : IComponent, IComponentCreationCallback
	{
		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
		    // When isNewCreated is false, nothing is registered.
		    if (isNewCreated)
		    {
		        var buff = Entity.Cmp<Buff>();
                buff.OnAddTarget.Register(AddTarget);
                buff.OnRemoveTarget.Register(RemoveTarget);
                foreach (var t in buff.CurrentTargets)
		        {
                    AddTarget(t);
		        }
                
		    }
	    }

	    void OnTargetPickup(EvilHandPickup sender)
        {
            Entity.Cmp<Buff>().RemoveTarget(sender.Entity);
        }

        void AddTarget(Entity target)
	    {
	        var pickup = target.Pickup;
	        // Targets without a Pickup get no handler.
	        if (pickup != null)
	        {
                pickup.Pickup.Register(new EventManager.SenderOnly<EvilHandPickup>(OnTargetPickup));
	        }
	    }

	    void RemoveTarget(Entity target)
	    {
            var pickup = target.Pickup;
            if (pickup != null)
            {
                pickup.Pickup.Unregister(new EventManager.SenderOnly<EvilHandPickup>(OnTargetPickup));
            }
        }
	}
}
