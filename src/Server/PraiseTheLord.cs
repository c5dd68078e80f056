/*
 * Keeps a worker near the lord of its owner's throne room. PerformAll loops between moving to a
 * random praise location and waiting 15 to 25 while PraiseTowards, a synced field, points at the
 * lord. The throne room is looked up once in OnEndCreate. Every loop pass first checks CanExecute,
 * so the loop ends as soon as the lord is gone or cannot be reached.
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

	[Seltalia.Shared.Hidden()]
	public class PraiseTheLord : global::Seltalia.Server.Activity, global::Seltalia.Shared.IActivityPerformAll, global::Seltalia.Shared.IBrainDescription
	{
		[NonSerialized()]
		private ThroneRoom throneRoom = default(ThroneRoom);
		
		[Synch()]
		private Location praiseTowards = default(Location);
		
		[NonSerialized()]
		private float praiseDistanceToHeart = 3;
		
		public PraiseTheLord() : base() {
		}
		
		public Location PraiseTowards {
			get { return this.praiseTowards; }
			set { ServerUtils.Set(this, 7548, ref this.praiseTowards, value); }
		}
		
		/// <summary>
		/// True only if a throne room with a lord exists and the lord's position is reachable by
		/// this entity.
		/// </summary>
		public bool CanExecute() {
			bool value;
			if ((this.throneRoom != null) && (this.throneRoom.TheLord != null)) {
				value = this.Entity.IsReachable(this.throneRoom.TheLord.Position);
			} else {
				value = false;
			}
			
			return value;
		}
		
		public override void OnEndCreate(bool isNewCreated) {
			base.OnEndCreate(isNewCreated);
			this.throneRoom = World.CmpList<ThroneRoom>(Entity.Owner).FirstOrDefault();
			if (ValidateObjectExtension.IsValid(this.throneRoom)) {
				// The 0.01 margin makes a worker standing right at PraiseMax pass the range check
				// in PerformAll.
				this.praiseDistanceToHeart = (this.throneRoom.PraiseMax + 0.01F);
			} else {
				// Without a throne room, CanExecute stays false and PerformAll ends at once.
				LoggingBase<IComponent>.Error(this, "Worker {0} with owner {1} has no throne room.", this, this.Owner);
			}
		}
		
		public override void OnPop() {
			base.OnPop();
			this.PraiseTowards = null;
		}
		
		public IEnumerable<global::Seltalia.Shared.BrainInstruction> PerformAll() {
			while (true) {
				if (!this.CanExecute()) {
					yield break;
				}
				
				// The approach move happens only when the worker starts outside the praise
				// distance.
				if (!this.Entity.Location.Position.InRange(
						this.throneRoom.TheLord.Position, 
						this.praiseDistanceToHeart)) {
					yield return this.MoveToLord();
				}
				
				yield return this.Praise();
				// After each praise the worker moves to another random praise location, so it
				// wanders between spots.
				yield return this.MoveToLord();
			}
		}
		
		private global::Seltalia.Shared.BrainInstruction Praise() {
			this.PraiseTowards = this.throneRoom.TheLord;
			return this.Wait(RandomUtil.NextFloat(15, 25));
		}
		
		private global::Seltalia.Shared.BrainInstruction MoveToLord() {
			// PraiseTowards is cleared while moving, so it is set only during the praise wait.
			this.PraiseTowards = null;
			if (ValidateObjectExtension.IsValid(this.throneRoom)) {
				return this.Move(this.throneRoom.GetRandomPraiseLocation());
			}
			
			// A short wait when the room is invalid; the next CanExecute check then ends the loop.
			return this.Wait(1F);
		}
		
		public global::Seltalia.Shared.ActivityInfo ActivityInfo {
			get {
				return new ActivityInfo {
					ActivityDescription = global::Seltalia.Shared.Loca.activity_idle,
					ActivityType = global::Seltalia.Shared.ActivityTypeEn.PraiseTheLord
				};
			}
		}
	}
}
