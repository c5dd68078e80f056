/*
 * Carries an amount of currency from one position to another. PerformAll reserves the amount at
 * the source tile, walks there, pays the pile out into the carried total and then walks to the
 * destination. The reservation token stays in reserved until the payout consumes it, or until
 * OnPop disposes it. OnPop also drops anything still carried as loot at the entity's position and
 * resets the synced fields, so currency carried when the activity ends is put back into the world.
 * BringData supplies the positions, approach distances, amount and currency manager.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using UnityEngine;
	using Seltalia.Shared;
	using BrainInstr = Seltalia.Shared.BrainInstruction;
	using PersistAttribute = global::PersistAttribute;

	public class BringCurrency : ActivityData<BringCurrency.BringData>, global::Seltalia.Shared.IActivityPerformAll
	{
		[Hidden()]
		[Synch()]
		[PersistAttribute()]
		private float carrying = default(float);
		
		[Hidden()]
		[PersistAttribute()]
		[Synch()]
		private string carryType = default(string);
		
		/// <summary>
		/// Reservation at the source tile. It is persisted but not synced, and is non-null only
		/// between the Reserve call and the payout or pop.
		/// </summary>
		[Hidden()]
		[PersistAttribute()]
		private CurrencyReserveToken reserved = default(CurrencyReserveToken);
		
		public BringCurrency() : base() {
		}
		
		private float Carrying {
			get { return this.carrying; }
			set { ServerUtils.Set(this, 55026, ref this.carrying, value); }
		}
		
		private string CarryType {
			get { return this.carryType; }
			set { ServerUtils.Set(this, 42570, ref this.carryType, value); }
		}
		
		private CurrencyManagerBase manager {
			get { return this.Data.Manager; }
		}
		
		public override void OnPush() {
			base.OnPush();
			// Derives the carried currency's kind from the manager's type name without its suffix;
			// a manager type named FooManager gives "Foo".
			this.CarryType = Utils.StripEnd(this.Data.Manager.GetType().Name, "Manager");
		}
		
		public IEnumerable<global::Seltalia.Shared.BrainInstruction> PerformAll() {
			this.reserved = this.manager.Reserve(this.Data.From.ToTile(), this.Data.Amount);
			// A missing reservation, or one that holds nothing, ends the activity before any
			// movement.
			if (((this.reserved == null) || (this.reserved.Amount <= 0))) {
				yield return this.Abort();
			}
			
			// While walking to the source, the mover checks every 0.3 and aborts once the reserved
			// currency is no longer available.
			this.Mover.Thought.Every(0.3F).When(this.ReservedNotAvailable).Abort();
			yield return this.Move(this.Data.From, this.Data.FromDistance);
			// PayFrom lowers res by what it pays out. For example, reserving 10 and having 3 left
			// in res means 7 were picked up.
			float res = this.reserved.Amount;
			this.manager.PayFrom(this.Data.From.ToTile(), ref res, this.Entity);
			// An unchanged res means nothing was paid, so there is nothing to carry.
			if ((res == this.reserved.Amount)) {
				yield return this.Abort();
			}
			
			this.Carrying = (this.Carrying + (this.reserved.Amount - res));
			this.Entity.ServerAnimation.SetTransportSpeed((this.Carrying > 0));
			// The pile has already paid out, so the reservation is released here rather than in
			// OnPop.
			this.reserved.Dispose();
			this.reserved = null;
			yield return this.Move(this.Data.To, this.Data.ToDistance);
		}
		
		public override void OnPop() {
			base.OnPop();
			if ((this.reserved != null)) {
				this.reserved.Dispose();
			}
			
			this.reserved = null;
			// A null manager means there is nowhere to put the currency back, so it is simply
			// reset below.
			if (((this.Carrying > 0) && (this.manager != null))) {
				this.manager.AddOrCreateLootAtPosition(this.Carrying, this.Entity.Location.Position, this.Entity);
			}
			
			this.Carrying = 0F;
			this.CarryType = null;
			this.Entity.ServerAnimation.SetTransportSpeed(false);
		}
		
		private bool ReservedNotAvailable() {
			return ((this.reserved == null) || !this.reserved.IsAvailable);
		}
		
		public class BringData
		{
			public Pos From;
			
			public float FromDistance;
			
			public Pos To;
			
			public float ToDistance;
			
			public float Amount;
			
			public CurrencyManagerBase Manager;
			
			public BringData() {
			}
		}
	}
}
