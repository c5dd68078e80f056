/*
 * Performs a BuildGimmickJob. It reserves enough toolboxes across currency piles, ordered by
 * arrival time. It fetches them in trips limited by the workshop carry capacity and drops them at
 * the gimmick. Once the available reservations on the target tile cover the cost, it waits the
 * build time and pays the cost from the job tile, making the gimmick no longer a hologram. The
 * reserves list holds the tokens and pile positions; TryReserveToolboxes prunes and extends it,
 * both when called directly and every 0.3. EnoughToolboxesAtGimmick refreshes availableAtHologram,
 * and PerformAll reads that value when deciding when to deliver. OnPop drops carried currency,
 * releases every token and clears the list.
 */
namespace Seltalia.Server
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Seltalia.Shared;
	using BrainInstr = Seltalia.Shared.BrainInstruction;
	using PersistAttribute = global::PersistAttribute;

	public class WorkerBuildGimmick : JobActivity<BuildGimmickJob>, global::Seltalia.Shared.IActivityPerformAll, global::Seltalia.Shared.IBrainDescription
	{
		/// <summary>
		/// Used both as the approach distance and as the in-range check before building.
		/// </summary>
		private const float DistanceToGimmickForBuilding = 1.7F;
		
		[Synch()]
		private bool buildingGimmick = default(bool);
		
		/// <summary>
		/// The reservation currently being fetched; a position of Pos.Zero means none was found.
		/// </summary>
		[Hidden()]
		[PersistAttribute()]
		private WorkerBuildGimmick.ReserveEntry nextEntry = default(WorkerBuildGimmick.ReserveEntry);
		
		[Hidden()]
		[PersistAttribute()]
		private int cost = default(int);
		
		/// <summary>
		/// The amount reserved and available on the target tile, as last computed by
		/// EnoughToolboxesAtGimmick.
		/// </summary>
		[Hidden()]
		[PersistAttribute()]
		private float availableAtHologram = default(float);
		
		[Hidden()]
		[PersistAttribute()]
		private WorkshopManager manager = default(WorkshopManager);
		
		[Hidden()]
		[Synch()]
		[PersistAttribute()]
		private float carryingAmount = default(float);
		
		[Hidden()]
		[PersistAttribute()]
		private System.Collections.Generic.List<WorkerBuildGimmick.ReserveEntry> reserves = new List<WorkerBuildGimmick.ReserveEntry>();
		
		public WorkerBuildGimmick() : base() {
		}
		
		private bool BuildingGimmick {
			get { return this.buildingGimmick; }
			set { ServerUtils.Set(this, 9644, ref this.buildingGimmick, value); }
		}
		
		public float CarryingAmount {
			get { return this.carryingAmount; }
			private set { ServerUtils.Set(this, 36942, ref this.carryingAmount, value); }
		}
		
		public override void OnPush() {
			base.OnPush();
			this.Thought.When(this.JobTargetIsInvalid).Stop();
			this.cost = this.Data.Cost;
			this.manager = this.Entity.GetManager<WorkshopManager>();
			// Reservations are renewed every 0.3, and the activity stops as soon as they can no
			// longer cover the cost.
			this.Thought.Every(0.3F).Unless(this.TryReserveToolboxes).Stop();
		}
		
		public IEnumerable<global::Seltalia.Shared.BrainInstruction> PerformAll() {
			if (!this.TryReserveToolboxes()) {
				yield break;
			}
			
			while (!this.EnoughToolboxesAtGimmick()) {
				this.Data.Stage = Job.Progress.Working;
				// Searches only piles away from the job tile, since reservations on that tile
				// already count toward the cost.
				this.nextEntry = BrainUtils.FindNearest<WorkerBuildGimmick.ReserveEntry>(
					this.Entity.Owner, 
					(r) => r.position, this.reserves.Where(
						(r) => (r.token.Tile != this.Data.Tile)), 
					this.Entity.Location.Position, 
					true);
				if ((this.nextEntry.position == Pos.Zero)) {
					yield return this.Abort("Could not find any currency, although we reserved it! Buuuh!");
				}
				
				// The fetch move stops early if the reservation disappears or the gimmick already
				// has enough.
				this.Mover.Thought.Every(1.4F).When(this.NextEntryNotAvailableAnymore).Stop();
				this.Mover.Thought.Every(0.3F).When(this.EnoughToolboxesAtGimmick).Stop();
				yield return this.Move(this.nextEntry.position, 0.5F);
				if (this.EnoughToolboxesAtGimmick()) {
					break;
				}
				
				if (this.NextEntryNotAvailableAnymore()) {
					if (!this.TryReserveToolboxes()) {
						yield break;
					}
					continue;
				}
				
				// Takes as much as the token holds and the remaining capacity allows. For example,
				// a token of 8 with capacity 5 and 2 carried gives 3.
				float toFetch = Math.Min(
					this.nextEntry.token.Amount, 
					(this.manager.EffectiveWorkerCarryCapacity - this.CarryingAmount));
				this.Log("Fetching {0} boxes from {1}", toFetch, this.nextEntry.position);
				if (!this.PickupCurrency(this.nextEntry.position.ToTile(), toFetch)) {
					if (!this.TryReserveToolboxes()) {
						yield break;
					}
					continue;
				}
				
				// Delivers when the worker is full, or when its load covers the cost beyond what
				// is already at the gimmick. For example, with a cost of 10, 4 available and 6
				// carried, it delivers.
				bool finishFetching = (this.CarryingAmount >= this.manager.EffectiveWorkerCarryCapacity);
				if (!finishFetching) {
					finishFetching = (this.CarryingAmount >= (this.cost - this.availableAtHologram));
				}
				
				if (finishFetching) {
					this.Log("Now bringing {0} boxes to target", this.CarryingAmount);
					this.Mover.Thought.Every(0.3F).When(this.EnoughToolboxesAtGimmick).Stop();
					yield return this.Move(this.Data.Target.Position, DistanceToGimmickForBuilding);
					// The drop creates loot on the target tile, which the next TryReserveToolboxes
					// reserves there, so EnoughToolboxesAtGimmick counts it.
					this.DropCurrency(this.Data.Target.Position);
					if (!this.TryReserveToolboxes()) {
						yield break;
					}
					
					if (this.EnoughToolboxesAtGimmick()) {
						break;
					}
				}
			}
			
			// A default position drops any load where the worker stands; the hologram rebuild runs
			// only if something was dropped.
			this.DropCurrency(default(Pos));
			if (!this.Entity.Location.Position.InRange(this.Data.Target.Position, DistanceToGimmickForBuilding)) {
				yield return this.Move(this.Data.Target.Position, DistanceToGimmickForBuilding);
			}
			
			this.Data.Stage = Job.Progress.Working;
			// While building, the check runs every 1.1 and aborts if the reserved toolboxes at the
			// gimmick fall short.
			this.Thought.Every(1.1F).Unless(this.EnoughToolboxesAtGimmick).Abort();
			this.BuildingGimmick = true;
			// Restores a destroyed gimmick before the build time starts.
			this.RebuildGimmickToHologram();
			yield return this.Wait((Constants.Instance.WorkerTimeToBuildGimmick / this.Worker.WorkSpeedupFactor));
			if (!this.EnoughToolboxesAtGimmick()) {
				yield break;
			}
			
			// The full cost is taken from the job tile, which is where the deliveries were
			// reserved.
			float moneyLeft = this.cost;
			this.manager.PayFrom(this.Data.Tile, ref moneyLeft, this.Entity);
			this.Data.Gimmick.IsHologram = false;
			this.Data.Stage = Job.Progress.Finished;
		}
		
		public override void OnPop() {
			base.OnPop();
			this.BuildingGimmick = false;
			this.DropCurrency(default(Pos));
			foreach (var entry in this.reserves) {
				if (entry.token != null) {
					entry.token.Dispose();
				}
			}
			
			this.reserves.Clear();
			this.availableAtHologram = 0F;
		}
		
		private bool NextEntryNotAvailableAnymore() {
			return !this.nextEntry.token.IsAvailable;
		}
		
		private bool JobTargetIsInvalid() {
			return ((this.Data == null) || !ValidateObjectExtension.IsValid(this.Data.Target));
		}
		
		/// <summary>
		/// PayFrom returns what it actually paid. That amount is then deducted from reservations on
		/// the same tile, carrying any excess on to the next one. For example, tokens of 3 and 4
		/// with 5 picked up: the first token is released with 2 left over, and the second is
		/// re-reserved at 2. Returns false only when nothing was picked up.
		/// </summary>
		private bool PickupCurrency(SeltaliaAsync.Evil.Tile tile, float toFetch) {
			float pickedUp = this.manager.PayFrom(tile, ref toFetch, this.Entity);
			if ((pickedUp <= 0)) {
				return false;
			}
			
			this.CarryingAmount = (this.CarryingAmount + pickedUp);
			this.Entity.ServerAnimation.SetTransportSpeed(true);
			for (int i = 0; (i < this.reserves.Count); i = (i + 1)) {
				if ((this.reserves[i].token.Tile == tile)) {
					float remaining = (this.reserves[i].token.Amount - pickedUp);
					if ((remaining <= 0)) {
						this.reserves[i].token.Dispose();
						this.reserves.RemoveAtUnsorted(i);
						pickedUp = (0F - remaining);
						if ((pickedUp <= 0)) {
							return true;
						}
						// The slot is checked again, because removal can put another entry at this
						// index.
						i = (i - 1);
					} else {
						this.reserves[i].token.Dispose();
						// Tokens are replaced rather than changed, with a new reservation for the
						// remainder.
						this.reserves[i] = new WorkerBuildGimmick.ReserveEntry {
								token = this.manager.Reserve(tile, remaining), 
								position = this.reserves[i].position
							};
						return true;
					}
				}
			}
			
			return true;
		}
		
		private void DropCurrency([System.Runtime.InteropServices.Optional] Pos toPosition) {
			this.Entity.ServerAnimation.SetTransportSpeed(false);
			if ((this.CarryingAmount > 0)) {
				// Pos.Zero means "at the worker's own position", but only when something is
				// carried.
				if ((toPosition == Pos.Zero)) {
					toPosition = this.Entity.Location.Position;
				}
				this.manager.AddOrCreateLootAtPosition(this.CarryingAmount, toPosition, this.Entity);
			}
			
			this.CarryingAmount = 0F;
			if ((toPosition != Pos.Zero)) {
				this.RebuildGimmickToHologram();
			}
		}
		
		/// <summary>
		/// Acts only on a valid gimmick that is neither a hologram nor alive. It destroys that
		/// gimmick and builds a new one with the same owner, template and location, then points the
		/// job at the new one.
		/// </summary>
		private void RebuildGimmickToHologram() {
			if ((((this.Data == null) 
						|| !ValidateObjectExtension.IsValid(this.Data.Gimmick)) 
						|| (this.Data.Gimmick.IsHologram 
						|| Combat.IsAlive(this.Data.Gimmick.Entity)))) {
				return;
			}
			
			var owner = this.Data.Gimmick.Entity.Owner;
			var template = this.Data.Gimmick.Entity.TemplateNonScene;
			var location = this.Data.Gimmick.Entity.Location.location;
			World.Destroy(this.Data.Gimmick);
			this.Data.Gimmick = Gimmick.DoBuildGimmick(owner, template, location).Cmp<Gimmick>();
			this.Data.Target = this.Data.Gimmick.Entity.Location;
		}
		
		private bool EnoughToolboxesAtGimmick() {
			// Recomputed from scratch on each call; only tokens on the target tile that are still
			// available count.
			this.availableAtHologram = 0;
			foreach (var entry in this.reserves) {
				if (((entry.token.Tile == this.Data.Target.Tile) && entry.token.IsAvailable)) {
					this.availableAtHologram = (this.availableAtHologram + entry.token.Amount);
				}
			}
			
			return (this.availableAtHologram >= this.cost);
		}
		
		/// <summary>
		/// A pile counts only if it is reachable. Piles on the job tile are always allowed, while
		/// other tiles holding a hologram or a dead gimmick are excluded.
		/// </summary>
		private bool IsFreeToolbox(Pos p) {
			if (!this.Entity.IsReachable(p)) {
				return false;
			}
			
			var t = p.ToTile();
			if ((this.Data.Tile == t)) {
				return true;
			}
			
			return !World.CmpList<Gimmick>(this.Entity.Owner).Any(
					(g) => ((g.Entity.Location.Tile == t) 
								&& (g.IsHologram 
								|| !Combat.IsAlive(g.Entity))));
		}
		
		private bool TryReserveToolboxes() {
			List<Pos> piles = new List<Pos>();
			this.manager.GetAllPilesWithCurrency(piles, this.IsFreeToolbox);
			// Drops reservations that became unavailable or unreachable before planning.
			for (int i = 0; (i < this.reserves.Count); i++) {
				if ((this.reserves[i].token.IsAvailable && this.Entity.IsReachable(this.reserves[i].position))) {
					continue;
				}
				
				this.reserves[i].token.Dispose();
				this.reserves.RemoveAtUnsorted(i);
				i -= 1;
			}
			
			float[] arrivalTimes = new float[piles.Count];
			for (int i = 0; (i < piles.Count); i++) {
				float time;
				// One pile without an arrival time makes the whole reservation attempt fail.
				if (!this.Data.TryGetArrivalTimeFast(piles[i].ToTile(), out time)) {
					return false;
				}
				
				arrivalTimes[i] = time;
			}
			
			var stillUsed = new List<int>();
			var newEntries = new List<Pair<Pos, float>>();
			// The cost still needed beyond what is already carried.
			float remaining = (this.cost - this.CarryingAmount);
			// Greedy: each pass takes the pile with the lowest arrival time, then marks it used by
			// setting its time to MaxValue. For example, with a cost of 10, pile A at time 2
			// holding 4 and pile B at time 5 holding 9, it reserves 4 at A and 6 at B.
			for (int k = arrivalTimes.Length; ((remaining > 0) && (k > 0)); k -= 1) {
				int best = -1;
				float val = float.MaxValue;
				for (int j = 0; (j < arrivalTimes.Length); j++) {
					if ((arrivalTimes[j] < val)) {
						best = j;
						val = arrivalTimes[j];
					}
				}
				
				if ((best < 0)) {
					Fail("Could not find anymore pile. Tell Rowan.");
					break;
				}
				
				SeltaliaAsync.Evil.Tile tile = piles[best].ToTile();
				float toRemove = Math.Min(this.manager.GetAvailable(tile), remaining);
				// Existing tokens on the chosen tile are kept and counted against the remaining
				// amount.
				for (int j = 0; (j < this.reserves.Count); j = (j + 1)) {
					if ((this.reserves[j].token.Tile == tile)) {
						stillUsed.Add(j);
						remaining -= this.reserves[j].token.Amount;
					}
				}
				
				// A new reservation is added only for what is still missing and actually
				// available.
				if (((remaining > 0) && (toRemove > 0))) {
					newEntries.Add(Pair.Create(piles[best], toRemove));
					remaining -= toRemove;
				}
				
				arrivalTimes[best] = float.MaxValue;
			}
			
			if ((stillUsed.Count != this.reserves.Count)) {
				// Iterates backwards so that stillUsed indices stay valid while entries are
				// removed.
				for (int i = (this.reserves.Count - 1); (i >= 0); i--) {
					if (!stillUsed.Contains(i)) {
						this.reserves[i].token.Dispose();
						this.reserves.RemoveAtUnsorted(i);
					}
				}
			}
			
			foreach (var pile in newEntries) {
				this.reserves.Add(new WorkerBuildGimmick.ReserveEntry {
						token = this.manager.Reserve(pile.First.ToTile(), pile.Second), 
						position = pile.First
					});
			}
			
			// True when the reservations, plus what is carried, cover the cost.
			return (remaining <= 0);
		}
		
		public global::Seltalia.Shared.ActivityInfo ActivityInfo {
			get {
				return new ActivityInfo {
					ActivityDescription = global::Seltalia.Shared.Loca.activity_build_gimmick,
					ActivityType = ((this.Data == null) || ((this.Data.Gimmick == null) || !this.Data.Gimmick.Entity.Has<Door>()) ? global::Seltalia.Shared.ActivityTypeEn.BuildGimmick_Trap
								: global::Seltalia.Shared.ActivityTypeEn.BuildGimmick_Door)
				};
			}
		}
		
		/// <summary>
		/// A reservation token paired with the pile position that the worker walks to.
		/// </summary>
		public struct ReserveEntry
		{
			public CurrencyReserveToken token;
			
			public Pos position;
		}
	}
}
