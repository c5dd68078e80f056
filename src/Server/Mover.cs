/*
 * Moves the entity to a single target or to any one of several targets, crossing regions through
 * teleports. Within one region the move goes to RegionMover. Between regions PerformAll picks a
 * teleport, walks to it with RegionMover if it is out of interact range, uses it, and loops from
 * the new region. The component also holds the speed state: the speed enum maps to a constant,
 * which is scaled by SpeedFactor and by the battle factor. Each change marks MaxSpeed dirty and
 * raises OnMaxSpeedChanged. StayAtPosition holds or releases the body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Seltalia.Shared;

namespace Seltalia.Server
{

/// <summary>
/// This class contains data about where and how something can move
/// <para>Designers are supposed to attach this to every Unit, Strongbox or Chest</para>
/// <para>Give is witha speed, which roughly influences how fast we walk</para>
/// </summary>
[AutoAddComponent(typeof(RegionMover))]
[AutoAddComponent(typeof(ServerNavAgent))]
public class Mover : ActivityData<Mover.MovementData>, IActivityPerformAll
{
	[Persist]
	SpeedEn speed = SpeedEn.Normal;
	[Synch,Hidden,Persist]
	RefCountedBool immobilized = new RefCountedBool();
	
	public enum SpeedEn
	{
		VerySlow,
		Slow,
		Normal,
		Fast,
		VeryFast
	}
	
	/// <summary>
	/// Setting an unchanged value returns early with no dirty marks or event. Otherwise MaxSpeed
	/// and BaseSpeed are recomputed from the new enum and marked dirty before listeners are told.
	/// </summary>
	[Buffable(BuffPartCategoriesEn.Slow)]
	[Synch]
	SpeedEn Speed {
		get { return speed; }
		set
		{ 
			if(speed == value) return;
			speed = value;
			Dirty_Mover.MaxSpeed (this, MaxSpeed);
			Dirty_Mover.BaseSpeed (this, BaseSpeed);
			OnMaxSpeedChanged.Raise();
		}
	}
	
	[Buffable(BuffPartCategoriesEn.Slow)]
	public RefCountedBool Immobilized 
	{ 
		get 
		{
			return immobilized.With(this, "Immobilized", 64418);
		}
	}
	
	[Hidden, Persist]
	RefCountedBool stayAtPosition = new RefCountedBool();
	public RefCountedBool StayAtPosition 
	{
		get { return stayAtPosition.With(this, "StayAtPosition"); }
	}
	
	/// <summary>
	/// Each enum value maps to its matching speed constant. A value without a case logs an error
	/// and falls back to 2.
	/// </summary>
	[Synch]
	public float BaseSpeed {
		get {
			switch (speed)
			{
			case SpeedEn.VerySlow:
				return Constants.Instance.SpeedVerySlow;
			case SpeedEn.Slow:
				return Constants.Instance.SpeedSlow;
			case SpeedEn.Normal:
				return Constants.Instance.SpeedNormal;
			case SpeedEn.Fast:
				return Constants.Instance.SpeedFast;
			case SpeedEn.VeryFast:
				return Constants.Instance.SpeedVeryFast;
			default:
				Error("Forgot to add enum constant {0}", speed);
				return 2;
			}
		}
	}
	
	[Hidden, Persist]
	RefCountedBool useBattleSpeedFactor = new RefCountedBool();
	
	[Buffable]
	public RefCountedBool UseBattleSpeedFactor
	{
		get
		{
			return useBattleSpeedFactor.With(this, "UseBattleSpeedFactor");
		}
	}
	
	[Hidden, Persist]
	float speedFactor = 1;
	/// <summary>
	/// A value within 1e-7 of 1 is snapped to exactly 1, so 0.99999995 becomes 1. The event is
	/// raised only while the entity is valid, but MaxSpeed is marked dirty either way.
	/// </summary>
	[Multiplicative]
	[Buffable(BuffPartCategoriesEn.Slow)]
	public float SpeedFactor 
	{
		get { return speedFactor; }
		set 
		{
			if(speedFactor == value) return;
			speedFactor = value;
			if(MathEx.Abs(1-speedFactor) < 0.0000001f) speedFactor = 1;
			if(Entity.Valid) OnMaxSpeedChanged.Raise();
			Dirty_Mover.MaxSpeed (this, MaxSpeed);
		}
	}
	
	/// <summary>
	/// For example, a base of 4 and a factor of 0.5 gives 2 outside battle, provided SpeedFactorMin
	/// is at most 0.5.
	/// </summary>
	[Synch]
	public float MaxSpeed { get { return BaseSpeed * Math.Max(Constants.Instance.SpeedFactorMin, SpeedFactor) * (UseBattleSpeedFactor ? Constants.Instance.BattleSpeedFactor : 1);  } }

	public EventRegistrar OnMaxSpeedChanged {
		get {
			return new EventRegistrar(this, "OnMaxSpeedChanged");
		}
	}

	/// <summary>
	/// Handlers are registered only when isNewCreated is true, so they are not added a second time.
	/// Battle-factor toggles refresh MaxSpeed, and StayAtPosition toggles hold or release the body.
	/// </summary>
	public override void OnEndCreate (bool isNewCreated)
	{
		base.OnEndCreate(isNewCreated);
		if (!isNewCreated)
			return;
		UseBattleSpeedFactor.OnActivated.Register0(SetMaxSpeedDirty);
		UseBattleSpeedFactor.OnDeactivated.Register0(SetMaxSpeedDirty);
		
		StayAtPosition.OnActivated.Register(StartStayAtPosition);
		StayAtPosition.OnDeactivated.Register(StopStayAtPosition);
	}

	void SetMaxSpeedDirty()
	{
		Dirty_Mover.MaxSpeed (this, MaxSpeed);
		OnMaxSpeedChanged.Raise();
	}
	
	/// <summary>
	/// Each Increment of Hold in StartStayAtPosition is paired with one Decrement here. With no
	/// Body, neither happens.
	/// </summary>
	void StopStayAtPosition()
	{
		var body = Entity.Body;
		if(body != null) body.Hold.Decrement(this);
	}
	void StartStayAtPosition()
	{
		var body = Entity.Body;
		if(body != null) body.Hold.Increment(this);
	}

	/// <summary>
	/// The move aborts as soon as Immobilized becomes active while this activity runs.
	/// </summary>
	public override void OnPush ()
	{
		base.OnPush ();
		
		Thought.WhenEvent(Mover.Immobilized.OnActivated).Abort();
	}
	
	/// <summary>
	/// A move that is still initializing or moving when popped is recorded as Aborted, so callers
	/// see a failure. A Success or NoPath set earlier is kept.
	/// </summary>
	public override void OnPop ()
	{
		if (Data != null)
		{
			if (Data.Status == Status.Moving || Data.Status == Status.Initializing)
				Data.Status = Status.Aborted;
		}
		base.OnPop ();
	}

	public enum Status
	{
		Initializing,
		Moving,
		Aborted,
		Success,
		/// <summary>
		/// Usually target cannot be reached because it is not connected to our current region
		/// </summary>
		NoPath
	}

	/// <summary>
	/// Describes either one Target, whose heading counts only when HasTargetRotation is set, or a
	/// list of MultiTargets. PerformAll uses MultiTargets whenever it is non-null.
	/// </summary>
	[Serializable]
	public class MovementData
	{
		public PosHead Target;
		public List<Pos> MultiTargets;
		public float Distance;
		public bool IsFailure {
			get
			{
				return Status == Status.Aborted || Status == Status.NoPath;
			}
		}
		public Status Status = Status.Initializing;
		public bool HasTargetRotation;
		public Pos FormationOffset;
		public float FormationSpeedFactor = 1;

		public static MovementData Move(Pos target, float distance = 0)
		{
			return new MovementData {
				Target = new PosHead(target, Heading.Identity),
				Distance = distance,
			};
		}


		public static MovementData Move(List<Pos> targets, float distance = 0)
		{
			return new MovementData {
				MultiTargets = targets,
				Distance = distance,
			};
		}

		/// <summary>
		/// For example, two targets at distance 3 print as "Multi a, b at 3". The full Target with
		/// heading is printed only when HasTargetRotation is set.
		/// </summary>
		public override string ToString ()
		{
			StringBuilder b = new StringBuilder();
			if (HasTargetRotation)
				b.Append(Target.ToString());
			else if (MultiTargets != null)
			{
				b.Append("Multi ");
				for (int i = 0; i < MultiTargets.Count; i++)
				{
					b.Append(MultiTargets[i]);
					if (i < MultiTargets.Count-1)
						b.Append(", ");
				}
			}
				
			else
				b.Append(Target.Position);
			if (Distance > 0)
				b.Append(" at ").Append(Distance);
			if (FormationOffset != Pos.Zero)
				b.Append(" offset ").Append(FormationOffset);
			return b.ToString();
		}
	}

	[Hidden,Persist]
	public Teleport SinglePlayerPortal;
	
	/// <summary>
	/// An empty MultiTargets list aborts at once. Standing on the target already succeeds without
	/// moving: this means position and heading when HasTargetRotation is set, position alone
	/// otherwise, or any one of MultiTargets.
	/// </summary>
	public IEnumerable<BrainInstruction> PerformAll()
	{
		if (Mover.Immobilized)
			yield return Abort("Immobilized");
		if(Data.MultiTargets != null && Data.MultiTargets.Count == 0)
		{
			yield return Abort();
			yield break;
		}
		var loc = Entity.Location.location;
		if(Data.MultiTargets == null)
		{
			if (Data.HasTargetRotation && Data.Target == loc || !Data.HasTargetRotation && Data.Target.Position == loc.Position)
			{
				Data.Status = Status.Success;
				yield break;
			}
		}
		else
		{
			foreach(var p in Data.MultiTargets)
			{
				if(loc.Position == p)
				{
					Data.Status = Status.Success;
					yield break;
				}
			}
		}
		
		// Each pass handles one hop. The first of MultiTargets, or Target, decides the target
		// region. In the same region RegionMover finishes the move; otherwise one teleport is used
		// and the loop checks again from the new region.
		while (true)
		{
			var targetRegion = Region.GetRegion(Data.MultiTargets != null ? Data.MultiTargets.First() : Data.Target.Position);
			if (null == targetRegion)
			{
				Log("Cannot move outside any region");
				Data.Status = Status.Aborted;
				yield return Abort(); // Cannot move outside of a region
			}

			var myRegion = Entity.Region;

			if (myRegion == targetRegion)
			{
				yield return Wait(Entity.CmpOrAdd<RegionMover>(), Data, BrainAbortAction.Abort);
				if (Data.Status != Status.Success)
					yield return Abort();
				break;
			}

			// SinglePlayerPortal is preferred when it leads directly from the current region into
			// the target region. Otherwise a matching teleport is searched for.
			Teleport teleport = null;
			if(SinglePlayerPortal != null && 
				SinglePlayerPortal.Entity.Region == myRegion && 
				SinglePlayerPortal.Target.Entity.Region == targetRegion)
			{
				teleport = SinglePlayerPortal;
			}
			if(teleport == null)
			{
				teleport = FindBestTeleport(Data.MultiTargets != null ? Data.MultiTargets.First() : Data.Target.Position, targetRegion, myRegion);
			}
			
			if (null == teleport)
			{
				Log("Target region " + targetRegion + " does not have an teleport from region " + myRegion);
				Data.Status = Status.NoPath;
				yield return Abort(); // Cannot move there
				break;
			}
			using (Thought.StopWhenInvalid(teleport))
			{
				var interact = teleport.Entity.Interactable;
				
				var beforeTeleportTarget = teleport.Entity.Location;
				// We are too far away from the teleporter, walk towards it:
				if (beforeTeleportTarget.Position.DistanceSq(Entity.Location.Position) > interact.InteractDistance * interact.InteractDistance)
				{
					// The walk toward the teleport keeps the caller's formation offset and speed
					// factor. If it fails, its status is copied into Data before aborting.
					var sectorData = new MovementData() {
						Target = beforeTeleportTarget.location,
						FormationOffset = Data.FormationOffset,
						FormationSpeedFactor = Data.FormationSpeedFactor
					};
					yield return Wait(Entity.CmpOrAdd<RegionMover>(), sectorData, BrainAbortAction.Abort);
					if (sectorData.Status != Status.Success)
					{
						Data.Status = sectorData.Status;
						yield return Abort();
						break;
					}
				}
				interact.InteractWith(Entity.CmpOrAdd<Interactor>());
				// If using the teleport left the entity outside the target region, it waits one
				// frame before the loop works out the route again.
				if (targetRegion != Entity.Region)
				{
					// We did not expect this
					Log("Teleport through '{0}' didn't lead us to our desired target region '{1}'. Did the teleporter get disabled or was the teleport target changed while we were on route?", teleport, targetRegion);
					yield return BrainInstruction.NextFrame();
				}
				// Otherwise jump to beginning of loop
			}
		}
	}

	/// <summary>
	/// When no teleport qualifies, the result is null, and a single match is returned directly.
	/// With several, outside the owner's home region the nearest one is taken. Inside it, the one
	/// whose exit lies closest to targetPos wins.
	/// </summary>
	Teleport FindBestTeleport(Pos targetPos, Region targetRegion, Region myRegion)
	{
		var reachable = World
			.CmpList<Teleport>()
			.Where(t => CanUseTeleport(t, targetPos, targetRegion, myRegion))
			.ToArray();
		
		if(reachable.Length == 0)
			return null;
		if(reachable.Length == 1)
			return reachable[0];
		if(myRegion != Region.GetHomeRegion(Entity.Owner))
		{
			return FindNearest(reachable);
		}
		// The closer this one is, the better it is prefered:
		return reachable.MinItem(t => t.Target.Entity.Location.Position.DistanceSq(targetPos));
	}
	
	/// <summary>
	/// A teleport qualifies only if the owner may use it, it leads from myRegion into targetRegion,
	/// and its entrance is reachable. IsReachable must also hold for its exit together with
	/// targetPos.
	/// </summary>
	bool CanUseTeleport(Teleport t, Pos targetPos, Region targetRegion, Region myRegion)
	{
		return t.IsUsableBy(Entity.Owner) &&
			t.Entity.Region == myRegion &&
			t.Target.Entity.Region == targetRegion &&
			Entity.IsReachable(t.Entity.Location.Position) &&
			// Also check targetPos:
			Entity.IsReachable(t.Target.Entity.Location.Position, targetPos);
	}
}

}
