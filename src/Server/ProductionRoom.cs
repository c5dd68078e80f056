using System;
using Seltalia.Shared;
using SeltaliaAsync.Evil;


namespace Seltalia.Server
{
	/// <summary>
	/// A room that is considered to have a purpose (need jobs done) when it contains a _production_ workstation (e.g. a
	/// workstation e.g. researchbooth is not a production workstation since it is not build directly).
	/// </summary>
	[RequireValidOwner]
	public abstract class ProductionRoom : IComponent, IComponentCreationCallback, IRoom, IRoomWithEfficiency, IValidatableObject
	{
		public Entity Entity { get; private set; }

		[NonSerialized]
		protected TileArea Area;




		/// <summary>
		/// Rooms without a RoomCollection always allow work; rooms with one need a production
		/// workstation.
		/// </summary>
		public virtual bool CanWorkHere()
		{
			var rc = Entity.Cmp<RoomCollection>();
			if (rc != null)
			{
				if (!rc.HasProductionWorkstation)
					return false;
			}
			return true;
		}

		public virtual void OnEndCreate(bool isNewCreated)
		{
			Area = Entity.Area;
		}
	}
}
