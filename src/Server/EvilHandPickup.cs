/*
 * Server side of an entity that the player's evil hand can lift and put down. TryPickup decides
 * whether the hand may take this entity, or a replacement chosen by BeforePickup listeners, then
 * marks that component Carried and records the hand in inHand. TryDrop finds a place, lets
 * BeforePutdown listeners move or veto it, and clears inHand. The client then calls FirePutdown
 * and FirePutdownFinished, which raise Putdown, choose an evil-interest target through
 * DecideEvilInterest, clear Carried and may send the entity through a portal. EvilHandIsNear calls
 * keep a one-second window during which a moving entity pauses its navigation.
 */
using System.Linq;
using Seltalia.Shared;
using System.Diagnostics;

namespace Seltalia.Server
{
	[AutoAddComponent(typeof (REvilHandPickupClient))]
	public class EvilHandPickup : Logging, IComponent, IComponentCreationCallback
	{
		/// <summary>
		/// Passed to BeforePickup listeners. A listener may swap Replacement for another entity, or
		/// set it to null so the client is answered with no object and no server state changes.
		/// </summary>
		public class ReplacementPickup
		{
			public Entity    Replacement;
		}

		/// <summary>
		/// Passed to BeforePutdown listeners, which may change Place to move the drop or set Vetoed
		/// to reject it. TryDrop honours Vetoed; DropAtThroneRoom only asserts that it stays false.
		/// </summary>
		public class PutdownPlace
		{
			public Pos       Place;
			public bool      Vetoed;
		}

		public delegate void BeforePickupFn( EvilHandPickup pickup, ReplacementPickup replacement );
		public delegate void PutdownFn( Pos place, PutdownPlace veto );
		public delegate void PutdownDecideEvilInterestFn( DecideEvilInterest decider );
		/// <summary>
		/// Collects bids from listeners and keeps the one with the smallest distance. A tie keeps
		/// the earlier bid, because Register ignores any distance that is not strictly smaller.
		/// </summary>
		public class DecideEvilInterest
		{
			public Entity      Sender;
			public Entity      EvilInterestTarget;
			/// If this is set, the player highlights this thing. 
			/// If this is null, the player highlights the EvilInterestTarget.
			/// Example: We give a gold pile but want the highlight to be on the dragon who carries it.
			public Entity      HighlightTarget;

			private System.Action<Entity> currentWinner;
			private float                 bestDistance = float.MaxValue;

			/// <summary>
			/// Example: bids at 5, then 3, then 3 leave the second bid as the winner. A bid with a
			/// null callback can still win; Call then does nothing while EvilInterestTarget and
			/// HighlightTarget stay set, which is how the portal bid in RaiseEvilInterest works.
			/// </summary>
			public void Register( float distance, Entity target, System.Action<Entity> callback, Entity highlightTarget = null )
			{
				if(distance >= bestDistance) return;
				currentWinner = callback;
				bestDistance = distance;
				EvilInterestTarget = target;
				HighlightTarget = highlightTarget != null ? highlightTarget : target;
			}

			public void Call()
			{
				if(currentWinner != null) currentWinner.Invoke(EvilInterestTarget);
			}

			/// <summary>
			/// Marked Conditional("DEBUG"), so calls such as the one in FirePutdown are removed
			/// from builds without DEBUG.
			/// </summary>
			[Conditional("DEBUG")]
			public void LogWinner(Entity context)
			{
				if(currentWinner == null)
					context.Log("EvilInterest: {0}", "<null>");
				else
					context.Log("EvilInterest: {0}.{1} ({2})", currentWinner.Target, currentWinner.Method.Name, this);
			}
		}

		[Persist] [Synch] [Constant] Seltalia.Shared.EvilHandPickupTypeEn pickupType;

		/// <summary>
		/// AI.Time until which the hand counts as near. Each EvilHandIsNear call moves it one
		/// second past the current time.
		/// </summary>
		[Persist] [Hidden] float untilEvilHandIsNearTime;

		/// <summary>
		/// When true, a drop inside the owner's dismiss hole keeps the exact place instead of
		/// snapping to a walkable neighbour.
		/// </summary>
		[Persist] [Constant] public bool CanBeDismissed = true;
		/// <summary>
		/// When true, the interest search can bid on a portal and FirePutdownFinished can teleport
		/// the entity through one.
		/// </summary>
		[Persist] bool mayUsePortals = true;

		[Synch] bool waitBecauseEvilHandIsNear;

		public Entity    Entity { get; private set; }

		public EvilHandPickupTypeEn PickupType { get { return pickupType; } }

		public EventRegistrar<BeforePickupFn, EvilHandPickup, ReplacementPickup>   BeforePickup    { get { return new EventRegistrar<BeforePickupFn, EvilHandPickup, ReplacementPickup>(this, "BeforePickup"); } }
		public EventRegistrar<EventManager.SenderOnly<EvilHandPickup>, EvilHandPickup> Pickup           { get { return new EventRegistrar<EventManager.SenderOnly<EvilHandPickup>, EvilHandPickup>(this, "Pickup"); } }
		public EventRegistrar<PutdownFn, Pos, PutdownPlace> BeforePutdown { get { return new EventRegistrar<PutdownFn, Pos, PutdownPlace>(this, "BeforePutdown"); } }
		public EventRegistrar<EventManager.SenderOnly<EvilHandPickup>, EvilHandPickup> Putdown         { get { return new EventRegistrar<EventManager.SenderOnly<EvilHandPickup>, EvilHandPickup>(this, "Putdown"); } }
		public EventRegistrar<EventManager.SenderOnly<EvilHandPickup>, EvilHandPickup> PutdownFinished { get { return new EventRegistrar<EventManager.SenderOnly<EvilHandPickup>, EvilHandPickup>(this, "PutdownFinished"); } }

		public EventRegistrar<PutdownDecideEvilInterestFn, DecideEvilInterest>	OnDecideEvilInterest { get { return new EventRegistrar<PutdownDecideEvilInterestFn, DecideEvilInterest>(this, "OnDecideEvilInterest"); } }

		public bool IsEvilHandNear					{ get { return AI.Time < untilEvilHandIsNearTime; } }

		bool WaitBecauseEvilHandIsNear
		{
			get { return waitBecauseEvilHandIsNear; }
			set
			{
				this.Set(ref waitBecauseEvilHandIsNear, value);
			}
		}

		[Persist] [Synch] [Hidden] bool carried;
		public bool Carried
		{
			get { return carried; }
			private set
			{
				this.Set(ref carried, value);
			}
		}

		/// <summary>
		/// Reference-counted flag. While it reads true, TryPickup refuses every lift.
		/// </summary>
		[Persist] [Synch] [Hidden] RefCountedBool preventPicking = new RefCountedBool();
		public RefCountedBool PreventPicking { get { return preventPicking.With(this, "PreventPicking"); } }

		/// <summary>
		/// Set only while a hand holds the entity. Carried stays true after the drop until
		/// FirePutdownFinished or CancelPickup clears it, so the two can differ.
		/// </summary>
		[Hidden] [Persist] ServerEvilHand inHand;

		/// <summary>
		/// When the entity comes out of creation still carried or held, the drop is put off by one
		/// frame so DropAtThroneRoom runs after creation has finished.
		/// </summary>
		public void OnEndCreate ( bool isNewCreated  )
		{
			if( Carried || inHand != null )
			{
				// don't be carried without hand
				AI.Updater.AddNextFrame(DropAtThroneRoom);
			}
		}

		/// <summary>
		/// Uses the AttackSpot of the owner's dungeon heart. When a hand holds the entity, it runs
		/// the normal drop path: BeforePutdown may move the place, OnDrop is raised, and
		/// FirePutdown raises Putdown and runs the interest search. The posHead passed to
		/// FirePutdown and FirePutdownFinished is built from the heart's spot itself.
		/// </summary>
		void DropAtThroneRoom()
		{
			Pos throneRoomPos       = DungeonHeart.GetInstance(Entity.Owner).AttackSpot;
		
			PosHead posHead         = new PosHead(throneRoomPos);

			if( inHand != null)
			{
				PutdownPlace p = new PutdownPlace{Place=throneRoomPos};
				BeforePutdown.Raise(throneRoomPos, p);
				Assert(!p.Vetoed, "DropAtThroneRoom() called but someone vetoed the drop down... I don't know if this can lead to problems, pleas check!");
				Entity.Location.SetLocationEx(new PosHead(p.Place, Entity.Location.Heading));
				ServerEvilHand.OnDrop.Raise(inHand.Entity.Owner, Entity);
				inHand = null;
				FirePutdown(posHead);
			}
			
			// FirePutdown leaves Carried set, so this step clears it and raises PutdownFinished.
			// When only Carried was set, just this step runs.
			if( Carried )
			{
				FirePutdownFinished(posHead);
			}
		}

		public void TryPickup( ServerEvilHand hand )
		{
			// The client is still answered, with a null object, so the hand learns the lift was
			// refused.
			if( PreventPicking )
			{
				REvilHand.AllowPickupObject(hand, Entity, null);
				return;
			}

			ReplacementPickup replacement = new ReplacementPickup{Replacement=Entity};
			// Only the hand's owner can lift the entity, and only when that owner is human;
			// otherwise the answer is null.
			if( hand.Entity.Owner != Entity.Owner || !hand.Entity.Owner.IsHuman() ) replacement.Replacement = null;
			if( replacement.Replacement != null )
			{
				// Don't replace EvilObjects which are currently getting used.
				var inUse = World.CmpList<EvilHandPickup>(Entity.Owner).FirstOrDefault(e => e.inHand != null);
				// Another pickup of the same type already in a hand does not block this one; a
				// different type does.
				if(inUse != null && inUse.pickupType != pickupType) replacement.Replacement = null;
			}
			if( replacement.Replacement != null )
				BeforePickup.Raise(this, replacement);

			REvilHand.AllowPickupObject(hand, Entity, replacement.Replacement);
			if( replacement.Replacement != null )
			{
				// A listener may supply another entity, and that entity's own EvilHandPickup takes
				// the carried state. If it has none, the client is told about the entity but no
				// server state changes.
				EvilHandPickup pickup = replacement.Replacement != Entity ? replacement.Replacement.Cmp<EvilHandPickup>() : this;
				if( pickup != null )
				{
					pickup.Carried = true;
					pickup.inHand = hand;
					pickup.Pickup.Raise(pickup);
					if(pickup.Entity.Brain != null) pickup.Entity.Brain.CheckBrain();
					ServerEvilHand.OnPickup.Raise(hand.Entity.Owner, pickup.Entity);
				}
			}
		}

		public void TryDrop( ServerEvilHand hand, Pos place, bool notifyClient = true )
		{
			// Shouldn't happen anymore, seems to be stale Brain updates
			if(inHand == null) return;

			// Any early return below leaves inHand set, so the entity stays in the hand. This
			// happens when no walkable neighbour is found (Pos.Zero), when the tile's room forbids
			// drops, or on a veto.
			bool releasedHereIsNearRelease = CanBeDismissed && ThroneRoom.IsInsideDismissHole(Entity.Owner, place);

			if( !releasedHereIsNearRelease )
			{
				place       = BrainUtils.FindNearestWalkableNeighbour(Entity, place);
			}

			if( place == Pos.Zero )
				return;

			NoRoomAllowed noRoomAllowed = Room.Get<NoRoomAllowed>(place.ToTile());
			if (noRoomAllowed != null && noRoomAllowed.NoDropAllowed)
				return;

			PutdownPlace veto = new PutdownPlace{Place=place};
			BeforePutdown.Raise(place, veto);
			if( !veto.Vetoed )
			{
				Entity.Location.SetLocationEx(new PosHead(veto.Place, Entity.Location.Heading));
				// With notifyClient false the DoDrop message is skipped, but the server state
				// changes the same way. Carried stays true; FirePutdown and FirePutdownFinished
				// from the client finish the putdown.
				if(notifyClient) REvilHand.DoDrop(hand, this, veto.Place, releasedHereIsNearRelease);
				inHand = null;
				ServerEvilHand.OnDrop.Raise(hand.Entity.Owner, Entity);
			}
		}

		/// <summary>
		/// Raises Putdown and PutdownFinished around clearing Carried. It skips the interest search
		/// and the portal check, and it does not touch inHand.
		/// </summary>
		[RPCTarget]
		void CancelPickup()
		{
			if( !Carried ) return;
			Putdown.Raise(this);
			Carried = false;
			PutdownFinished.Raise(this);
		}

		/// <summary>
		/// Takes the client's position only when neither coordinate is NaN and the spot is
		/// walkable; otherwise the server position is sent back to the client. When the entity is
		/// not Carried, no events are raised.
		/// </summary>
		[RPCTarget]
		void FirePutdown( PosHead clientPosHead_TODO )
		{
			Assert(!float.IsNaN(clientPosHead_TODO.Position.X) && !float.IsNaN(clientPosHead_TODO.Position.Z), "EvilHandPickup.FirePutdown: clientPos contains NaN!");
			if( !float.IsNaN(clientPosHead_TODO.Position.X) && !float.IsNaN(clientPosHead_TODO.Position.Z) && Entity.IsWalkable(clientPosHead_TODO.Position) )
			{
				Entity.Location.SetLocationEx(clientPosHead_TODO);
			}
			else
			{
				Entity.Location.SynchToClient();
			}

			Assert(Carried, "Trying to put down {0}, but he isn't carried. Tell Alex or Sam.", Entity);
			if(!Carried) return;
			Putdown.Raise(this);

			// Evil hand interests
			DecideEvilInterest decider = new DecideEvilInterest { Sender = Entity };
			// Each listener bids; the nearest bid's callback then runs with its target.
			RaiseEvilInterest(decider);
			decider.LogWinner(Entity);
			decider.Call();
		}

		/// <summary>
		/// Bids come, in order, from this pickup's own listeners, from each EvilInterestGenerator's
		/// instance event, from the static legacy event, and last from a portal whose sensor
		/// currently contains this entity's stimulus. The portal bids at the distance to the sensor
		/// centre and has no callback.
		/// </summary>
		private void RaiseEvilInterest(DecideEvilInterest decider)
		{
			OnDecideEvilInterest.Raise(decider);
			foreach (EvilInterestGenerator generator in World.CmpList<EvilInterestGenerator>())
				generator.DecideEvilInterestFor.Raise(Entity, decider);

#pragma warning disable 618 // Only for savegame compability.
			EvilInterestGenerator.OnDecideEvilInterestFor.Raise(Entity, decider);
#pragma warning restore 618

			// Special for portals, where it's okay that the interest is targeted at something outside the walking area (111181)
			if(mayUsePortals)
			{
				PhxStimulus stimulus = Entity.Stimulus;
				if(stimulus != null)
				{
					Teleport portal = World.CmpList<Teleport>().FirstOrDefault(t => t.Entity != null && t.Entity.SensorComponent != null && t.Entity.SensorComponent.Sensor != null && t.Entity.SensorComponent.Sensor.CurrentlyInside.Contains(stimulus));
					if(portal != null)
					{
						decider.Register(Entity.Location.Position.Distance(portal.Entity.SensorComponent.Sensor.CenterInside), portal.Entity, null);
					}
				}
			}
		}

		/// <summary>
		/// Moves the entity to the client's position and runs the bid round without calling the
		/// winner. Only HighlightTarget is reported to the player, and it is null when nobody bid.
		/// </summary>
		[RPCTarget]
		void RetrieveEvilInterest( Player player, Pos position )
		{
			Entity.Location.SetLocationEx(new PosHead(position, Entity.Location.Heading));
			DecideEvilInterest interest = new DecideEvilInterest { Sender = Entity };
			RaiseEvilInterest(interest);
			REvilHand.ReportEvilInterest(player, interest.HighlightTarget);
		}

		/// <summary>
		/// Assigns Location.location directly, where FirePutdown uses SetLocationEx. A living
		/// entity still standing inside a portal's sensor is then teleported.
		/// </summary>
		[RPCTarget]
		void FirePutdownFinished( PosHead clientPosHead_TODO )
		{
			if( !Carried ) return;
			Carried = false;

			if( !float.IsNaN(clientPosHead_TODO.Position.X) && !float.IsNaN(clientPosHead_TODO.Position.Z) && Entity.IsWalkable(clientPosHead_TODO.Position) )
				Entity.Location.location = clientPosHead_TODO;
			else
				Entity.Location.SynchToClient();
			PutdownFinished.Raise(this);

			if(mayUsePortals && Combat.IsAlive(Entity))
			{
				PhxStimulus stimulus = Entity.Stimulus;
				if(stimulus != null)
				{
					Teleport portal = World.CmpList<Teleport>().FirstOrDefault(t => t.Entity != null && t.Entity.SensorComponent != null && t.Entity.SensorComponent.Sensor != null && t.Entity.SensorComponent.Sensor.CurrentlyInside.Contains(stimulus));
					if(portal != null) portal.DoTeleport(Entity);
				}
			}
		}

		/// <summary>
		/// Each call cancels the pending far event and schedules a new one a second ahead. The
		/// entity therefore stays paused as long as calls arrive at least once per second.
		/// OnEvilHandIsNear runs only on the change from far to near.
		/// </summary>
		[RPCTarget]
		void EvilHandIsNear()
		{
			AI.Updater.RemoveEvent(OnEvilHandIsFar);
			bool wasFar = !IsEvilHandNear;
			float maximumTime = 1f;
			untilEvilHandIsNearTime = AI.Time + maximumTime;
			if( wasFar )
			{
				OnEvilHandIsNear();
			}
			AI.Updater.AddTimedEvent(OnEvilHandIsFar, maximumTime);
		}

		/// <summary>
		/// Pauses only an entity that is out of combat, not RTS-controlled, in its home region, not
		/// transporting anything, has a nav agent and has a running Mover.
		/// </summary>
		private void OnEvilHandIsNear()
		{
			ServerNavAgent agent = Entity.Cmp<ServerNavAgent>();

			if( Entity.Combat != null && Entity.Combat.HasEnemies )
				return;
			if( RtsControlledActivity.IsControlled(Entity) )
				return;
			if( Entity.Region != Region.GetHomeRegion(Entity) )
				return;
			if( Entity.ServerAnimation.IsTransportingSomething )
				// I don't want to expose a variable if a boy is busy on a job. This condition will work at the moment.
				return;
			if(agent == null)
				return;
			Mover mover = Entity.Cmp<Mover>();
			if( mover == null || !mover.Running )
				return;
			agent.PauseMovement = true;
			WaitBecauseEvilHandIsNear = true;
		}

		/// <summary>
		/// Clears the flag and resumes movement even when OnEvilHandIsNear had returned early
		/// without pausing.
		/// </summary>
		private void OnEvilHandIsFar()
		{
			WaitBecauseEvilHandIsNear = false;
			ServerNavAgent agent = Entity.Cmp<ServerNavAgent>();
			if(agent == null) return;
			agent.PauseMovement = false;
		}
	}
}
