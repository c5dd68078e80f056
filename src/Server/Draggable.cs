/*
 * Makes its entity follow a dragging Location. Assigning Dragger detaches from the previous
 * dragger, attaches to the new one and reports the change. Attaching hands navigation to external
 * control, follows the dragger's moves and snaps into place at once.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// Keeps the entity owning this component at the position of its dragger.
	/// Disables the dragger's body while attached.
	[AutoAddComponent(typeof(Location))]
	[AutoAddComponent(typeof(RDraggableClient))]
	[RPCTarget]
	public class Draggable : IComponent, IValidatableObject
	{
		[NonSerialized]
		private Location location;

		[Persist]
		[Synch]
		private Location dragger;

		public Entity Entity { get; private set; }

		public Location Dragger
		{
			get
			{
				return this.dragger;
			}
			set
			{
				if (object.ReferenceEquals(this.dragger, value))
				{
					return;
				}
				// Detaching runs before the field is overwritten, so the unsubscribe and the
				// counter decrement reach the old dragger.
				if (this.dragger.IsValid())
				{
					this.DetachedFromDragged();
				}
				this.dragger = value;
				if (this.dragger.IsValid())
				{
					this.AttachToDragged();
				}
				Dirty_Draggable.Dragger(this, this.dragger);
			}
		}

		private void AttachToDragged()
		{
			ServerNavAgent serverNavAgent = this.Entity.Cmp<ServerNavAgent>();
			if (serverNavAgent != null)
			{
				serverNavAgent.SetExternalControlled(true);
			}
			// Draggers flagged CanNotMove get no location subscription, so only the snap at the
			// end of attaching places the entity.
			if (!this.dragger.CanNotMove)
			{
				this.dragger.OnLocationChanged.Register0(new global::System.Action(this.OnParentLocationChanged));
			}
			if (this.dragger.Entity.Body != null)
			{
				// The increment is keyed by this component and DetachedFromDragged decrements it
				// the same way, so attach and detach must stay paired.
				this.dragger.Entity.Body.Disabled.Increment(this);
			}
			this.OnParentLocationChanged();
		}

		private void DetachedFromDragged()
		{
			ServerNavAgent serverNavAgent = this.Entity.Cmp<ServerNavAgent>();
			if (serverNavAgent != null)
			{
				serverNavAgent.SetExternalControlled(false);
			}
			if (!this.dragger.CanNotMove)
			{
				this.dragger.OnLocationChanged.Unregister(new global::System.Action(this.OnParentLocationChanged));
			}
			if (this.dragger.Entity.Body != null)
			{
				this.dragger.Entity.Body.Disabled.Decrement(this);
			}
		}

		private void OnParentLocationChanged()
		{
			if (this.location == null)
			{
				this.location = this.Entity.Location;
			}
			// Only the position comes from the dragger; the entity keeps its own heading. Location
			// is cached on the first move.
			this.location.SetLocationEx(new PosHead(this.dragger.Position, this.location.Heading), false, false);
		}
	}
}
