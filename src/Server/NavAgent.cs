/*
 * Computes a unit's per-tick steering velocity. A Move call resets state, sets the targets and
 * claims a flow field. Advance first checks arrival against each target; otherwise
 * CalculateVelocity takes the flow-field direction from FlowVelocity, lets the constraints reshape
 * it, stops in front of doors and averages it with recent frames. The agent can steer from a
 * formation-offset position, and that offset is suspended for a growing interval whenever it leads
 * into walls, out of bounds or against the main direction. Ending a move through OnTargetReached
 * clears the state before the caller's callback runs. Entity must be set before moving, because
 * flow-field claims and enemy avoidance use it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server { 
/// <summary>
/// POD structure to partially hande steering of a Unit.
/// contains multiple potential fields, which steer multiple elements, like walls,
/// obstacles and units.
/// also contains informations pertaining combat, like the primary target, max speed, ...
/// </summary>
[NoPersist] // as a Client this is never in the cache, as a server its constructed from scratch as the world progresses
public class  NavAgent   {   
    /// <summary>
    /// Maps the agent's real position to the point it navigates from. FormationMaxSpeedFactor
    /// scales the speed clamp in Advance.
    /// </summary>
    public interface IFormationSpec {
        Pos GetFormationPosition(Pos position);
        Pos FormationShouldPosition { get; }
        float FormationMaxSpeedFactor { get; }
    }

    /// <summary>
    /// Identity mapping with an unchanged speed limit, so the agent navigates from where it
    /// actually stands.
    /// </summary>
    public class NoFormationSpec : IFormationSpec {
        public Pos GetFormationPosition(Pos position) {
            return position;
        }
        public Pos FormationShouldPosition {
            get { return Pos.Zero; }
        }
        public float FormationMaxSpeedFactor {
            get {
                return 1f;
            }
        }
    }

    /// <summary>
    /// Shifts the navigation point by FormationPosition: a unit at (10,5) with FormationPosition
    /// (2,0) paths as if it stood at (8,5). FormationSlowdown becomes the speed factor.
    /// </summary>
    public class AABBFormationSpec : IFormationSpec {
        public Pos FormationPosition;
        public float FormationSlowdown;

        public Pos GetFormationPosition(Pos pos) {
            return pos - FormationPosition;
        }
        public Pos FormationShouldPosition {
            get { return Pos.Zero; }
        }
        public float FormationMaxSpeedFactor {
            get {
                return FormationSlowdown; 
            }
        }
    }
    /// <summary>
    /// Shared default that ResetInternalData installs, so formation is never null between moves.
    /// </summary>
    public static readonly IFormationSpec NoFormation = new NoFormationSpec();

    /// <summary>
    /// Passed to the flow-field manager on claim and release, and dereferenced without a null check
    /// in AvoidEnemies.
    /// </summary>
    public Entity Entity { get; set; } // must be filled before its used!

    [Shared.Hidden, Persist] public float Radius;

    public float MaxSpeed;
    /// <summary>
    /// Advance sets this to 1 before clamping, so the formation speed factor is applied on every
    /// clamped step.
    /// </summary>
    [Persist, Shared.Hidden] private float allowedSpeedup = 1;   //< we need to cache this and poss serialize it iff we encounter performance issues

    /// <summary>
    /// Arrival radius around each target; it stays 0 unless Move or MoveDirectLine passes one in.
    /// </summary>
    private float stoppingDistance;
    private const float NeighbourhoodScanRadius = 10;
    /// <summary>
    /// Seconds between neighbour rescans; also the shortest formation-block interval.
    /// </summary>
    private const float NeighbourhoodScanInterval = 0.5f;
    private FarseerWorld farseer;
    /// <summary>
    /// AI time at which GetNeighbours next rescans; setting it to now forces a rescan.
    /// </summary>
    private float nextScanNeighbours;

    /// <summary>
    /// An empty list means the agent is idle (IsMoving is false).
    /// </summary>
    private List<Pos> target = new List<Pos>();
    private FlowField flowField;
    /// <summary>
    /// Cleared before it is invoked, so each move reports its outcome at most once.
    /// </summary>
    private Action<bool> onTargetReached;
    private IFormationSpec formation;
    
    public FlowField _EditorFlowField() {
        return flowField;
    }
	
    public bool IsMoving { get { return target.Count > 0; } }
    public bool HasFlowField { get { return flowField != null && flowField.IsReady; } }
    
	/// <summary>
	/// Reused between scans; without a physics world it stays empty.
	/// </summary>
	private List<Entity> neighbours = new List<Entity>(2);
	
	/// <summary>
	/// Scales how far ahead AvoidWall scans at each stage.
	/// </summary>
	private const float FutureTimeInterval = 0.7f;
    
    /// <summary>
    /// While AI time is before this, the formation offset is ignored.
    /// </summary>
    private float blockFormationUntil;
    /// <summary>
    /// Length of the next formation block; it grows by a penalty factor per new block and shrinks
    /// back toward the scan interval while unblocked.
    /// </summary>
    private float blockFormationInterval = NeighbourhoodScanInterval;
    
	/// <summary>
	/// Run in list order each stage; each may rewrite the velocity and returns true when it did.
	/// </summary>
	private List<ConstraintFn> constraints;
	delegate bool ConstraintFn(
		int stage, 
		Pos position,
		ref Pos desiredVelocity);

	/// <summary>
	/// Separation runs before AvoidEnemies, so enemy avoidance sees the already separated velocity.
	/// </summary>
	public NavAgent() {
		constraints = new List<ConstraintFn>();
		constraints.Add(new ConstraintFn(Separation));
		constraints.Add(new ConstraintFn(AvoidEnemies));
		if(World.Instance != null) {
            farseer = World.Cmp<FarseerWorld>(); 
		}
	}
    

	/// <summary>
	/// Releases resources without invoking the move callback.
	/// </summary>
	public void OnDestroy() {
        ReleaseFlowField();
		target = new List<Pos> ();
	}

    private void ReleaseFlowField() {
        if(flowField != null) {
            var fm = World.Instance == null ? null : FlowFieldManager.Instance;
            if(fm != null) {
                // The claim is released under the same Entity it was made with.
                fm.Release(flowField, Entity);
            }
            flowField = null;
        }
    }

    public void _EditorMove(Pos target, FlowField flowField) {
        ResetInternalData();
        this.onTargetReached = null;
        this.flowField = flowField;
        this.target = new List<Pos>() {target};
    }

	/// <summary>
	/// Move the specified target directly, without flow fields, to the target.
	/// Useful when there are no walls (FoW), or the target is the position we are at (to rotate units).
	/// </summary>
	/// <param name="target">Target.</param>
	public void MoveDirectLine(Pos target, float stoppingDistance, Action<bool> onTargetReached ) {
        // No flow field is claimed, so FlowVelocity steers straight at the target.
        ResetInternalData();
        this.stoppingDistance = stoppingDistance;
        this.onTargetReached = onTargetReached;

        this.target = new List<Pos> {target};
    }  
     

    /// <summary>
    /// ResetInternalData releases any previous field before the new claim. Formation is assigned
    /// after the reset, because the reset reinstalls NoFormation.
    /// </summary>
    public void Move(Pos target, ICostField costField, float stoppingDistance, Action<bool> onTargetReached, IFormationSpec formation) {
        ResetInternalData();
        this.stoppingDistance = stoppingDistance;
        this.onTargetReached = onTargetReached;
        flowField = FlowFieldManager.Instance.Claim(target, costField, Entity, FlowFieldManager.Priority.Moving);
        this.target = new List<Pos> {target};
        this.formation = formation;
    }
    /// <summary>
    /// Multi-target move with no stopping distance and no formation. The caller's list is stored
    /// as-is, not copied.
    /// </summary>
    public void Move(List<Pos> target, ICostField costField, Action<bool> onTargetReached) {
        ResetInternalData();
        this.onTargetReached = onTargetReached;
        flowField = FlowFieldManager.Instance.Claim(target, costField, Entity, FlowFieldManager.Priority.Moving);
        this.target = target;
    }

    /// <summary>
    /// The velocity smoothing history and the neighbour cache survive a reset.
    /// </summary>
    void ResetInternalData() {
        target = new List<Pos> ();
        formation = NoFormation;
        stoppingDistance = 0; 
        ReleaseFlowField();
        onTargetReached = null;
        blockFormationUntil = 0;
        blockFormationInterval = NeighbourhoodScanInterval;
        framesLeftToKeepSameSign = 0;
    }

    public void Stop() {
        OnTargetReached(false);
    }

    /// <summary>
    /// Returns the velocity for this tick. A non-positive deltaTime returns zero without ending the
    /// move. nearGoal stays true unless the full steering path runs.
    /// </summary>
    public Pos Advance(float deltaTime, Pos position, out bool stoppedMoving, out bool nearGoal) {
        nearGoal = true;

		if (deltaTime <= 0) {
            stoppedMoving = false;
			return Pos.Zero;
        }
		
        if (!IsMoving) {
            stoppedMoving = true;
			return Pos.Zero;
        }
        // While the formation is blocked, the real position is used.
        Pos formationPosition =  blockFormationUntil > AI.Time ? position : formation.GetFormationPosition( position );
        if(blockFormationUntil < AI.Time) {
            // Unblocked ticks shrink the next block length by half of deltaTime, down to the scan
            // interval.
            blockFormationInterval = Math.Max(NeighbourhoodScanInterval, blockFormationInterval - deltaTime / 2);
        }
        
        LogPoint("Position", position);
        if(formationPosition != position) {
            LogPoint("Formation Position", formationPosition);
        }
        LogPoint("Target", target.FirstOrDefault());

        // The first target that satisfies any case decides. The stopping-distance test comes
        // first, so the exact-arrival branch only fires when stoppingDistance is below 0.01.
        for (int i = 0; i < target.Count; i++)
        {
            float distance = formationPosition.Distance(target[i]);
            if (distance <= stoppingDistance)
            {
                OnTargetReached(true);
                stoppedMoving = true;
                return Pos.Zero;
            }
            if (distance <= 0.01f)
            {
                // Requirement: the target will be reached this frame!
                var arrivalVelocity = (target[i] - formationPosition) / deltaTime;
                OnTargetReached(true);
                stoppedMoving = true;
                return arrivalVelocity;
            }
            // Within one cell the agent aims to land on the target this frame: 0.3 away with
            // deltaTime 0.05 asks for 6 units/s, which is then clamped to MaxSpeed.
            if (distance < NavCell.Width)
            {
                // Requirement: stop after this frame: the target will be get missed next time this gets called!
                stoppedMoving = false;
                var gotoTarget = (target[i] - formationPosition) / deltaTime;
                return gotoTarget.GetClamped(MaxSpeed);
            }
        }

        allowedSpeedup = 1;
        var vel = CalculateVelocity(position, deltaTime);
        // With MaxSpeed 4 and a formation factor of 0.5 the clamp is 2.
        var ret =
            vel.GetClamped(MaxSpeed * allowedSpeedup * (allowedSpeedup == 1 ? formation.FormationMaxSpeedFactor : 1));

        // CalculateVelocity may have ended the move, for example on arrival, an unreachable goal
        // or a blocking door.
        if (!IsMoving) {
            stoppedMoving = true;
            return ret;
        }

        LogArrow("Velocity", position, position + ret);

        // CalculateVelocity should  really calc this somehow
        stoppedMoving = false;
        nearGoal = false;
            
		return ret;
	}

    /// <summary>
    /// Rescans within NeighbourhoodScanRadius at most once per interval. Between scans the cached
    /// list can hold entities that have since become invalid.
    /// </summary>
    List<Entity> GetNeighbours(Pos position) {
        if(farseer == null) {
            return neighbours;
        }
        
        if(nextScanNeighbours <= AI.Time) {
            neighbours.Clear();
            BrainUtils.FindAround<Entity>(position, NeighbourhoodScanRadius, neighbours);
            nextScanNeighbours = AI.Time + NeighbourhoodScanInterval;
        }
        return neighbours;
    }

    Pos CalculateVelocity(Pos position, float deltaTime) {
        // The flow velocity can finish the move via OnTargetReached, so IsMoving is checked again
        // right after.
        Pos desiredVelocity = FlowVelocity(position, true);

        LogArrow("Flow Velocity", position, position + desiredVelocity);
         
        if (!IsMoving) {
            return Pos.Zero;
        }

        // Near-zero components are snapped to exactly zero so tiny noise does not give a spurious
        // heading.
        if (Utils.AlmostEquals (desiredVelocity.Z, 0, 0.001f)) {
            desiredVelocity.Z = 0;	
        }
        if (Utils.AlmostEquals (desiredVelocity.X, 0, 0.001f)) {
            desiredVelocity.X = 0;	
        }

        // Stages run 2, 1, 0 and stop at the first stage where no constraint changed the velocity.
        // A change during stage 0 counts as blocked and yields zero.
        for(var stage = 2; stage >= 0; stage--) {
            var converged = true;
            for(var constraintNo = 0; constraintNo < constraints.Count; constraintNo ++) {
                var newDesiredVelocity = desiredVelocity;
                if(constraints[constraintNo].Invoke(stage, position, ref newDesiredVelocity)) {
                    converged = false;
                    if(stage == 0) { 
                        LogPoint("Blocked", position);
                        return Pos.Zero;
                    }
                    desiredVelocity = newDesiredVelocity;
                }
            } 
            if(converged) {
                break;
            }
        }

        // heterogenous speed control towards doors that open
        var c = Entity == null ? null : Entity.Combat;
        if(c != null) {
            foreach(var co in c.CloseCombatEnemies) {
                if(!co.Alive) { //probably never happens
                    continue;
                }
                var doorL = co.Entity.Cmp<CostFieldDoor>();
                if(doorL == null) {
                    continue;
                }     
                if(!(doorL.Active || c.CanAttack(co))) {  
                    continue;
                }
                if(co.Entity.Cmp<Gimmick>().Deactivated) {
                    continue;
                }
                var heading = co.Entity.Location.location;
                // The edge points lie 1.8 to each side along the door's local X axis, transformed
                // by its location.
                var left = heading * new Pos(-1.8000001f, 0);
                var right = heading * new Pos(1.8000001f, 0);
                var toLeft = left - position;
                var leftH = toLeft.ToHeading();
                var rightH = (right - position).ToHeading();
                var leftArc = Heading.ShortestArc(leftH, desiredVelocity.ToHeading());
                var rightArc = Heading.ShortestArc(leftH, rightH);
                // is desiredVel between leftH and rightH?
                if(Math.Sign(leftArc) == Math.Sign(rightArc) && Mathf.Abs(leftArc) < Mathf.Abs(rightArc)) {
                    Stop();
                    return Pos.Zero;
                }
            } 
        }
        
        // quickfix for wiggeling
        var ret = velocityM3 * 0.25f + velocityM2 * 0.25f + velocityM1 * 0.25f + desiredVelocity * 0.25f;
        velocityM3 = velocityM2; velocityM2 = velocityM1; velocityM1 = desiredVelocity;
        
        return ret;
    }
    /// <summary>
    /// Previous desired velocities, newest first.
    /// </summary>
    Pos velocityM1, velocityM2, velocityM3;

    /// <summary>
    /// Returns a velocity of length MaxSpeed, or zero. Each failure with the formation offset
    /// blocks the formation and retries once from the real position, so recursion is at most one
    /// level deep.
    /// </summary>
    Pos FlowVelocity(Pos position, bool useFormationOffset) {
        if(useFormationOffset && blockFormationUntil > AI.Time) {
            useFormationOffset = false;
        }
        
        var nearFormationPosition = useFormationOffset ? formation.GetFormationPosition( position ) : position;

        if (!HasFlowField) {
            PerfMon.Report(PerfCat.NoFlowFieldReady, 1);
            // Without a ready field the agent heads straight at the first target.
            return (target[0]-nearFormationPosition).GetWithLengthOrZero(MaxSpeed);
        }
        
        // we have our flow field

        var bounds = flowField.CostField.Bounds;
        var cell = nearFormationPosition.ToNavCell( bounds.Start );
        



        // if i am out of bounds...
        if (!cell.IsValid(bounds.Size) ) {
            if(useFormationOffset) {
                // retry without offset
                BlockFormation();
                return FlowVelocity(position, false);
            }

            // revert to moving directly towards the first goal on global scale...
            return (target[0]-nearFormationPosition).GetWithLengthOrZero(MaxSpeed);
		}

		// we are in our bounds, but are at our target!
		if (flowField.IsTargetCell( cell) ) {
            // finaly find our target point thats next to us, and turn towards that one
            for(var i = 0; i < target.Count; i++) {
                if(target[i].ToNavCell(bounds.Start) == cell) {
                    return (target[i] - nearFormationPosition).GetWithLengthOrZero(MaxSpeed);
                }
            }
            OnTargetReached(true);
			return Pos.Zero;
		}

        if(flowField.IsWall(cell)) {
            // we are on a wall
            if(useFormationOffset) {
                // retry without offset
                BlockFormation();
                return FlowVelocity(position, false);
            }

            LogPoint("Stuck In Wall", cell.GetCenter(flowField.CostField.Bounds.Start));
            // find a tile that is walkable
            var walkablePointInNearestNeighbour = flowField.GetNearestNonWall( cell );
            if (walkablePointInNearestNeighbour == cell) {
                LogPoint("Stuck in Nirvana", position);
                OnTargetReached(false);
                return Pos.Zero;
            }
            return ( flowField.GetCenter( walkablePointInNearestNeighbour ) - nearFormationPosition).GetWithLengthOrZero(MaxSpeed);
        }

        if(!flowField.IsReachable(cell)) {
			// this means our goal, at least the part of it closes to us, is unreachable
            if(useFormationOffset) {
                // retry without offset
                BlockFormation(3);
                return FlowVelocity(position, false);
            }

            LogPoint("Unreachable", position);
            OnTargetReached(false);
			return Pos.Zero;
		}


        // if i am in range of small walls, which happens more often:
       
        var alsoCheckNeighbours = true;

        NavCell centerCell;
        if(!useFormationOffset) {
            centerCell = cell;
        } else {
            // its ok to have a formation, as long as the center points into a valid direction
            foreach(var centerNeighbour in position.ToNavCell(bounds.Start).FourNeighbours(bounds.Size)) {
                if(flowField.IsWall(centerNeighbour)) {
                    BlockFormation();
                    return FlowVelocity(position, false);
                }
            }
            alsoCheckNeighbours = false;
            centerCell = position.ToNavCell(bounds.Start);
        }

        var direction = flowField.GetDirection(cell);

        // If the formation cell's flow direction turns more than 90 degrees away from the real
        // cell's, and the first target is farther than the scan radius, the real cell's direction
        // wins.
        if(cell != centerCell) {
            var centerDirection = flowField.GetDirection(centerCell);
            if(Heading.ShortestArc(centerDirection.ToHeading(), direction.ToHeading()) > 90) {
                if(!target[0].InRange(position, NeighbourhoodScanRadius)) {
                    BlockFormation();
                    direction = centerDirection;
                }
            }
        }

        var tunedSteering = false;
        if(alsoCheckNeighbours) {
            foreach(var cardinalNeighbour in centerCell.FourNeighbours(bounds.Size)) {
                if(flowField.IsWall(cardinalNeighbour)) {
                    var cardinalCenter = cardinalNeighbour.GetCenter(bounds.Start);
                    // project our position to the coordinated of the wall
                    // if the distance between us and the wall is smaller (way smaller) than half the unit then...
                    var iVecX = centerCell.X != cardinalNeighbour.X; 
                    // This is the distance along the wall's axis from the wall cell's centre,
                    // minus half a cell, which is roughly the gap to the wall face.
                    var blockDist = Math.Abs(iVecX ? cardinalCenter.X - nearFormationPosition.X : cardinalCenter.Z - nearFormationPosition.Z);
                    blockDist -= (NavCell.Width / 2);
                    if(Math.Abs(blockDist) < 0.075f) {
                        // The nudge adds a half-unit push away from the wall: a wall at X+1 adds
                        // (-0.5, 0).
                        direction += new Pos((centerCell.X - cardinalNeighbour.X) * 0.5f, (centerCell.Z - cardinalNeighbour.Z) * 0.5f);
                        tunedSteering = true;
                    }
                }
            }
        }
        if(!tunedSteering) {
            // contend with diagonal walls if we are very close to them
            foreach(var diagonalNeighbour in centerCell.DiagonalNeighbours(bounds.Size)) {
                if(flowField.IsWall(diagonalNeighbour)) {
                    var diagonalCenter = diagonalNeighbour.GetCenter(bounds.Start);
                    // A diagonal wall centre within a squared distance of 0.33125 nudges the
                    // direction away along both axes.
                    if(diagonalCenter.InRangeSq(nearFormationPosition, 0.33125f)) {
                        direction += new Pos((centerCell.X - diagonalNeighbour.X) * 0.5f, (centerCell.Z - diagonalNeighbour.Z) * 0.5f);
                        tunedSteering = true;
                    }
                }
            }
        }
        if(tunedSteering) {
            // Renormalised so that a nudged direction still ends at MaxSpeed after scaling.
            direction = direction.Normalized;
        }

        return direction * MaxSpeed;
    }

    void BlockFormation() {
        BlockFormation(2);
    }
    /// <summary>
    /// A new block lasts the current interval and then multiplies the interval by the penalty.
    /// Re-blocking while still blocked only extends the block from now. With interval 0.5 and
    /// penalty 2, successive fresh blocks last 0.5 s, 1 s and 2 s.
    /// </summary>
    void BlockFormation(float penalty) {
        if(blockFormationUntil <= AI.Time) {
            blockFormationUntil = AI.Time + blockFormationInterval;
            blockFormationInterval *= penalty;
        } else {
            blockFormationUntil = AI.Time + blockFormationInterval;
        }
    }
    
	/// <summary>
	/// Scans ahead by Radius plus stage times 0.7/6. When the line of walk to that point is
	/// blocked, it replaces the velocity with the flow velocity, or zero without a field. A change
	/// counts only above stage 0.
	/// </summary>
	bool AvoidWall(
		int stage,
		Pos position, 
		ref Pos desiredVelocity) {
		// Case 1: We stand still, irrelevant
		if (desiredVelocity == Pos.Zero) {
			return false;
		}

		// [Base]
		// Case 2: We move and we hit a wall
        var scanSize = Radius;
        scanSize += stage * FutureTimeInterval / 6f;
        
        Pos scanPoint = position + MathEx.Rotate(new Pos(0, 1), desiredVelocity.ToHeading()) * scanSize;
        LogPoint("Wall Scan Stage " + stage, scanPoint);

        NavCell blockStart;
        var straightLine = HasLineOfWalk(position, scanPoint, out blockStart);
        
		if (straightLine) {
			return false;
		}
        LogPoint("Wall Collision", blockStart.GetCenter(flowField != null ? flowField.CostField.Bounds.Start : new Tile()));
		
        // we have collision, now calculate the remaining desired Velocity
        // this causes the unit to slide along  walls or other obstacles
        desiredVelocity = HasFlowField ?
			FlowVelocity(formation.GetFormationPosition(position), true) : 
            Pos.Zero;

        // 2nd run, 2nd part, 1st stage
        return stage > 0;
	}
	
    /// <summary>
    /// Steers around the nearest enemy body ahead. Enemy bodies count only if they are enabled and
    /// do not pass through enemies, and the agent's own body must be the same. Dodging is skipped
    /// within three radii of any target, so the agent can still close in on its goal.
    /// </summary>
    bool AvoidEnemies(
		int stage,
		Pos position, 
		ref Pos desiredVelocity) {
        if(stage < 1) {
            return false;
        }

		// we can only dodge with an enabled body that collides with enemies
		var body = Entity.Body;
		if (body == null || body.Disabled || body.PassThroughEnemy) {
            return false;
        }

		foreach (var position_ in target) {
			if (position_.InRange(position, Radius * 3)) {
				return false;
			}
		}

        // In this frame Z runs forward along the desired heading and X sideways.
        var cp = new PosHead(position, desiredVelocity.ToHeading());
        var nearestPointOfCollision = new Pos(0, float.MaxValue);
        float nearestCollisionRadius = 0;
        foreach (Entity neighbour in GetNeighbours(position)) {
            if(neighbour == null) {
                continue;
            }
			if (neighbour == this.Entity) {
				continue;
			}
            var c = neighbour.Body;
            // only collide with normal bodies? dont collide with building edges, for example
			// only collide with enemies
			if(c == null || c.PassThroughEnemy || c.Disabled || neighbour.Owner == this.Entity.Owner) {
				continue; 
			}
				
            var cl = neighbour.Location.Position;
            var clOrigin = cp.ToLocal(cl);
            // Anything not nearer ahead than the current best candidate is skipped. A candidate
            // also has to lie within the combined radius sideways and between 0 and three combined
            // radii forward.
            if(nearestPointOfCollision.Z <= clOrigin.Z) {
                continue;
            }
			
			var combinedRadius = Radius + (neighbour.Body == null ? Radius : neighbour.Body.Radius);
            // is to wide away from the ship ot ignore it, even if we would not hit it
			if(Math.Abs(clOrigin.X) > combinedRadius) {
				continue;
			}
            
            // if his origin behind us, ignore him
			var forwardAmount = clOrigin.Z;
			if (forwardAmount < 0) {
				continue;
				// if he is too far away, then ignore him
			}               
            
			if (forwardAmount > combinedRadius * 3) {
				continue;
			}
               
            nearestPointOfCollision = clOrigin;
            nearestCollisionRadius = combinedRadius;
        }
        if(nearestPointOfCollision.Z == float.MaxValue) {
            // With no candidate, the held dodge side is released.
            framesLeftToKeepSameSign = 0;
			return false;
		}
            
		var nearestAim = cp * nearestPointOfCollision; 
        var sign = MathEx.SignUnity(nearestPointOfCollision.X);
        if(framesLeftToKeepSameSign > 0) {
            framesLeftToKeepSameSign--;
            sign = lastFrameNearestCollisionSign;
        }
        // The aim lies 1.1 combined radii to the side opposite the enemy's lateral offset. An
        // enemy at X 0.3 with a combined radius of 1 gives an aim X of -0.8.
        var jammingAvoid = new Pos(nearestPointOfCollision.X - sign * (nearestCollisionRadius * 1.1f),
            nearestPointOfCollision.Z );
        var jammingAim = cp * jammingAvoid;
        
		// The offset to the aim is multiplied by MaxSpeed rather than normalised, so the speed
		// grows with the distance to the aim.
		var move = (jammingAim - position) * MaxSpeed;

        LogCircle("AvoidGlobal", jammingAim, Radius);
        LogCircle("AvoidNearestCollision", nearestAim, nearestCollisionRadius - Radius);
		desiredVelocity = move;
            
        // On the call where the counter runs out, the held sign is stored again with a fresh count
        // of 5. The dodge side therefore only changes after a call with no candidate or after a
        // reset.
        if(framesLeftToKeepSameSign <= 0) {
            lastFrameNearestCollisionSign = sign;
            framesLeftToKeepSameSign = 5;
        }
		return true;
	}
    float lastFrameNearestCollisionSign;
    int framesLeftToKeepSameSign = 0;

	/// <summary>
	/// Pushes away from every neighbour, of any owner, that is closer than two radii. Each push is
	/// weighted by its overlap, and the sum is divided by the total overlap. A single neighbour 1.5
	/// away with Radius 1 gives a unit-length push.
	/// </summary>
	bool Separation(
		int stage,
		Pos position,
		ref Pos desiredVelocity) { 
        if(stage < 1) {
            return false;
        }
		Pos sep = Pos.Zero;
		float dist = 0;
		var minDist = (Radius * 2);
		foreach (Entity neighbour in GetNeighbours(position)) {
            if(!neighbour.IsValid()) {
                // An invalid neighbour forces a fresh scan on the next call.
                nextScanNeighbours = AI.Time;
                continue;
            }
			var vecToNeigbour = position - neighbour.Location.Position;
			var distVecLen = vecToNeigbour.Length;
			if (distVecLen >= minDist) {
				continue;
			}
			var distDelta = minDist - distVecLen;
			sep += vecToNeigbour.GetWithLengthOrZero(distDelta);
			dist += distDelta;
		}
		// Equal, opposite pushes cancel out to zero and count as no change.
		if (dist == 0 || sep == Pos.Zero) {
			return false;
		}
		sep /= dist;
		LogArrow("Separation", position, position + sep);
				
		desiredVelocity = desiredVelocity + sep;
        return true;
    }


    /// <summary>
    /// Uses the flow field's cost field when one is ready, and otherwise the enemy cost field of
    /// the region containing the position.
    /// </summary>
    bool HasLineOfWalk(Pos position, Pos to, out NavCell lastWalkable) {
        if(HasFlowField) {
            return flowField.CostField.HasLineOfWalk(position, to, out lastWalkable);
        }
        var region = Region.GetRegion(position);
        return region.CostFieldEnemy.HasLineOfWalk(position, to, out lastWalkable);
    }
    
    void OnTargetReached(bool targetReached) {
        // The callback is copied before the reset clears it, so the callback can start a new move
        // without that move being wiped.
        var otr = onTargetReached;
        ResetInternalData();
        if(otr != null) {
            otr(targetReached);
        }
    }

    /// <summary>
    /// Editor-only debug sink. The Conditional methods below and every call to them are compiled
    /// out unless UNITY_EDITOR is defined.
    /// </summary>
    public static ISteeringLog _Editor_Log;
    [Conditional("UNITY_EDITOR")]
    void LogCircle(string label, Pos position, float radius) {
        if(_Editor_Log != null) {
            _Editor_Log.LogCircle(this, label, position, radius);
        }
    }
    [Conditional("UNITY_EDITOR")]
    void LogPoint(string label, Pos position) {
        LogCircle(label, position, 0);
    }
    [Conditional("UNITY_EDITOR")]
    void LogArrow(string label, Pos position, Pos target) {
        if(_Editor_Log != null) {
            _Editor_Log.LogArrow(this, label, position, target);
        }
    }


    public interface ISteeringLog {
        void LogCircle(NavAgent context, string label, Pos position, float radius);
        void LogArrow(NavAgent context, string label, Pos position, Pos target);
    }

    struct Neighbour {
        public Entity Entity;
        public float Radius;
    }
}
}
