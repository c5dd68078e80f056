/*
 * Specializes the generic currency manager for beer kept in breweries: it supplies the worker
 * carry capacity, the barrel animation and the per-tile storage limit, and pushes the current
 * amount to clients through the synched Beer property.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	/// <summary>
	/// The player's beer: barrels stored on the tiles of the breweries, brewed by workers and drunk
	/// by thirsty monsters.
	/// </summary>
	public class BeerManager : CurrencyManager<BeerManager, Brewery>
	{
		[Hidden, Persist, Buffable, Multiplicative, Description("Speeds up brewing in all breweries.")]
		public float GlobalProductionSpeedFactor = 1f;

		[Hidden, Persist, Buffable, Multiplicative, Description("Scales the thirst of all monsters.")]
		public float GlobalThirstFactor = 1f;

		[Hidden, Persist, Buffable, Multiplicative, Description("Scales the thirst of monsters while they guard.")]
		public float GlobalThirstFactorWhileGuarding = 1f;

		[Synch]
		public float Beer { get { return Current; } }

		protected override void UpdateCurrentSynch()
		{
			// Beer has no field of its own and only mirrors Current, so its value is pushed
			// explicitly here.
			Dirty_BeerManager.Beer(this, Beer);
		}

		protected override ushort CapacitySynchId
		{
			get { return 0; }
		}

		protected override float WorkerCarryBaseCapacity
		{
			get { return Constants.Instance.WorkerCarryBeerCapacity; }
		}

		protected override AnimationPropsEn AnimationProp
		{
			get { return AnimationPropsEn.Barrel; }
		}

		public override float GetMaxStorage(Tile tile)
		{
			Brewery room = Room.Get<Brewery>(tile);
			RoomCollection collection = (room == null) ? null : room.Entity.Cmp<RoomCollection>();
			// Storage per tile comes from the brewery's RoomCollection; a tile outside any
			// brewery, or a brewery without that component, gets float.MaxValue, so no limit
			// applies.
			return collection != null ? collection.GetCapacityAtTile(tile) : float.MaxValue;
		}
	}
}
