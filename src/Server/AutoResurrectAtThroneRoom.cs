/*
 * Revives an entity after it dies, but only when its owner matches the configured owner. Each
 * death raises a counter and sets a revival time from the formula. While the activity runs,
 * Perform brings the body to a spot beside that owner's dungeon heart, waiting once before it
 * teleports. It then waits out the remaining time and revives the entity. The entity cannot be
 * picked up between push and pop.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Slowly repush ourselves into the Dungeon Heart, preferably until we wake up.
    /// </summary>
	public class AutoResurrectAtThroneRoom : Activity, IActivityPerform, IActivityPriorized, IBrainDiedActivity
    {
        [Synch, Hidden, Persist]
        private float waitUntil;
        [Persist]
        private Formula resurrectionTime = new Formula("MIN(60, x * 10 + 10)");

        [Persist]
        private OwnerEn onlyResurrectWhenOwnedBy;

        [Hidden, Persist]
        private int diedCount = 0;
        [Persist]
        private float waitTimeUntilTeleport = 4f;
        [Persist, Hidden]
        private bool waitedForTeleport;
        [Hidden, Synch, Persist]
        private bool resurrecting;

        public AutoResurrectAtThroneRoom()
		{
		}

        public int ActivityPriority { get { return 100;} }

		private float WaitUntil { get { return waitUntil; } set { this.Set(ref waitUntil, value); } }
		private bool Resurrecting { get { return resurrecting; } set { this.Set(ref resurrecting, value); } }

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			
			// Registered in OnEndCreate, which runs for both new and loaded entities.
			this.Entity.Combat.Died.Register0_NonSerialized(OnDied);
		}

		private void OnDied()
		{
			waitedForTeleport = false;
			Resurrecting = false;
			// Deaths under any other owner are not counted and leave WaitUntil unchanged.
			if (this.Entity.Owner != onlyResurrectWhenOwnedBy)
				return;

			diedCount++;
			if (resurrectionTime != null)
			{
				// With the default formula and x as the death count, the first death gives MIN(60,
				// 20) = 20, so revival is due 24 seconds after death. From the fifth death on, the
				// delay stays at 60 + 4 = 64.
				WaitUntil = AI.Time + resurrectionTime.Evaluate(null, diedCount) + waitTimeUntilTeleport;
			}
			else
			{
				WaitUntil = AI.Time + 5.0f;
			}
		}

	    public override void OnPush()
	    {
	        base.OnPush();
	        this.Entity.Pickup.PreventPicking.Increment(this);
	    }

	    public BrainInstruction Perform()
	    {
	        if (this.Entity.Owner != onlyResurrectWhenOwnedBy)
	            return Wait(5f);

	        var originalDh = DungeonHeart.GetInstance(this.Entity.Owner);
	        if (originalDh == null)
	            return Abort("Could not find DungeonHeart");

			Pos throneRoom = originalDh.Entity.Location.location * new Pos(0f, 6f);
	        // Outside a 4-unit radius of the spot, the first call only waits. The next call
	        // teleports, and waitedForTeleport stays set until the next death.
	        if (!throneRoom.InRange(this.Entity.Location.Position, 4.0f))
	        {
	            if (!waitedForTeleport)
	            {
	                waitedForTeleport = true;
	                return Wait(waitTimeUntilTeleport);
	            }

                this.Entity.Location.Position = throneRoom;
	        }
		    Resurrecting = true;
	        // WaitUntil already includes the teleport wait, so waiting before the teleport does
	        // not push revival later. If the time has already passed, revival happens in this same
	        // call.
	        var remainingTime = WaitUntil - AI.Time;
	        if (remainingTime > 0)
	            return Wait(remainingTime);

			this.Combat.Revive(100f);
		    Resurrecting = false;
	        return Stop();
	    }

	    public override void OnPop()
	    {
	        base.OnPop();
	        this.Entity.Pickup.PreventPicking.Decrement(this);
	    }
    }
}
