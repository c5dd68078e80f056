/*
 * Carries currency from a workstation's output pile into storage tiles of the room that holds the
 * workstation. OnPush looks up that room's currency manager once. PerformAll walks to the output
 * and takes up to carryAmount. It then keeps walking to the nearest tile with spare capacity and
 * adding what fits until nothing is carried. Anything still carried when the activity pops is
 * dropped as loot at the unit's position.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class ProductionCleanProductionOutput : ActivityData<Workstation>, IActivityPerformAll
	{
		[Synch, Hidden, Persist]
		private float currentCarryAmount;
		[Hidden, Persist]
		private CurrencyManagerBase manager;
		[Persist]
		private float carryAmount = 3f;

		public ProductionCleanProductionOutput()
		{
		}

		private float CurrentCarryAmount { get { return currentCarryAmount; } set { this.Set(ref currentCarryAmount, value); } }

		public override void OnPush()
		{
			base.OnPush();

		    this.manager = GetManager();
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            // Checked every 0.2 seconds while the unit walks to the pile. The walk aborts if the
            // workstation becomes invalid or has nothing ready to fetch.
            this.Mover.Thought.Every(0.2f).When(ProductionPileEmptyOrInvalid).Abort();
            yield return Move(Data.ProductionOutput, 0.5f);

            this.CurrentCarryAmount = Data.FetchCurrency(this.carryAmount);
            this.Entity.ServerAnimation.SetTransportSpeed(true);

            if (manager == null)
            	yield return Abort();

            while (CurrentCarryAmount > 0f)
			{
				Room r = Room.Get(Data.Entity.Location.Tile);
				if (r == null)
					yield return Abort("Suddenly not inside a room anymore");

				// Only tiles whose maximum storage exceeds their current amount are candidates,
				// and the room is looked up again on every pass.
				Tile nearest = ServerUtils.FindNearestTile(this.Entity.Region.CostFieldUnitsInHomeRegion, this.Entity.Location.Tile, t => t, r.Entity.Area.Tiles.Where(t => manager.GetMaxStorage(t) - manager.Get(t) > 0f));
				// The room has no free capacity, so the sequence ends while still carrying. OnPop
				// then drops the rest as loot.
				if (nearest == default(Tile))
					yield break;

				yield return Move(nearest.Center, 0.5f);
				float amount = CurrentCarryAmount;
                if (this.manager != null)
				{
					// TryAdd leaves in amount the part that did not fit. Writing it back keeps the
					// loop going to another tile until the load reaches zero.
					manager.TryAdd(this.Entity.Location.Position, ref amount, this.Entity);
				}
				CurrentCarryAmount = amount;
			}
		}

		public override void OnPop()
		{
			base.OnPop();

		    if (CurrentCarryAmount > 0f)
		    {
                if (this.manager != null)
                    this.manager.AddOrCreateLootAtPosition(this.CurrentCarryAmount, this.Entity.Location.Position, this.Entity);

                CurrentCarryAmount = 0f;
		    }
		    
			this.Entity.ServerAnimation.SetTransportSpeed(false);
		}

	    private CurrencyManagerBase GetManager()
	    {
	        var room = Room.Get(Data.Entity.Location.Tile);
	        if (room == null)
	        {
	            this.Fail("Workstation {0} is not inside a room", Data);
	            return null;
	        }

	        var storage = room.Entity.Cmp<IRoomStorage>();
	        if (storage == null)
	        {
	            this.Fail("Workstation {0} is not inside an IRoomStorage", Data);
	            return null;
	        }

	        return storage.CurrencyManager;
	    }

	    private bool ProductionPileEmptyOrInvalid()
	    {
			if (!Data.IsValid())
				return true;
			
			if (!Data.HasReadyToFetchCurrency)
				return true;
			
			return false;
	    }
	}
}
