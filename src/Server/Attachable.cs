/*
 * Keeps an entity's position glued to a parent Location, while the entity keeps its own heading.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[AutoAddComponent(typeof(Location))]
	public class Attachable : IComponent
	{
		[NonSerialized]
		private Location location;

		[Synch]
		[Persist]
		private Location parent;

		public Entity Entity { get; private set; }

		public Location Parent
		{
			get { return parent; }
			// Only movable parents are subscribed to, since a fixed parent never raises changes.
			// The immediate call places the entity once in either case, and the old subscription
			// is dropped before the field changes.
			set
			{
				if (this.parent == value)
					return;

				if (this.parent.IsValid() && !this.parent.CanNotMove)
				{
					this.parent.OnLocationChanged.Unregister(OnParentLocationChanged);
				}

				this.parent = value;

				if (this.parent.IsValid())
				{
					if (!this.parent.CanNotMove)
					{
						this.parent.OnLocationChanged.Register0(OnParentLocationChanged);
					}
					OnParentLocationChanged();
				}

				Dirty_Attachable.Parent(this, this.parent);
			}
		}

		/// <summary>
		/// Location is cached lazily from the entity. The body, if any, is moved to the same
		/// position.
		/// </summary>
		private void OnParentLocationChanged()
		{
			if (this.location == null)
				this.location = Entity.Location;

			location.SetLocationEx(new PosHead(parent.Position, location.Heading), false, false);

			if(Entity.Body != null)
				Entity.Body.Position = parent.Position;
		}
	}
}
