/*
 * Keeps a unit gathered at its owner's rally flag while the activity runs. OnPush sets up periodic
 * thoughts: one stops the activity when the owner has no RallyFlag, one walks the unit back when
 * it strays, and one sometimes wanders it around the point. The cached rallyPoint is recomputed
 * every 10 seconds and whenever the region's cost field turns dirty. Perform sends a unit standing
 * in the flag's exit teleport area through that teleport. OnPop undoes the dirty registration and
 * the battle speed increment from OnPush, so the two must stay paired.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    //--------------------------------------------------------------------------
    public partial class CanBeRallied : ActivityFightAware, IActivityPerform, IBrainDescription
    {
        /// <summary>
        /// Time before which IsRallied reports false; Perform moves it half a second ahead when no
        /// flag exists. It is not serialized, so it resets to its default of 0.
        /// </summary>
        [NonSerialized]
        float errorWithRallyUntil;

        /// <summary>
        /// Cached target from FindEffectiveRallyPoint; Pos.Zero is the "no point" marker that makes
        /// both move thoughts and TooFarFromRallyPoint do nothing.
        /// </summary>
        [Persist, Hidden]
        Pos rallyPoint;

        //----------------------------------------------------------------------
        [Persist]
        RefCountedBool rallied = new RefCountedBool();

        [Hidden, Persist]
        RefCountedBool ignoreRally = new RefCountedBool();

        [Buffable]
        public RefCountedBool Rallied
        {
            get { return rallied.With(this, "Rallied", 0); }
        }

        public RefCountedBool IgnoreRally
        {
            get { return ignoreRally.With(this, "IgnoreRally", 0); }
        }

        //----------------------------------------------------------------------
        public bool IsRallied
        {
            // All three must hold. If Perform found no flag at AI.Time 10, this stays false until
            // 10.5 even with Rallied set.
            get { return !IgnoreRally &&  Rallied && AI.Time >= errorWithRallyUntil; }
        }

        //----------------------------------------------------------------------
        private RallyFlag rallyFlag
        {
            get
            {
                // Looked up fresh on every access, so a flag removed or added since the last tick
                // is seen at once; with several flags for the owner only the first is used.
                return World.CmpList<RallyFlag>(Entity.Owner).FirstOrDefault();
            }
        }

        //----------------------------------------------------------------------
        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            if (isNewCreated && Entity.Brain != null)
            {
                // If player marks the unit as rallied or not, the unit will
                // restart.
                Rallied.OnActivated.Register(Entity.Brain.CheckBrain);
                Rallied.OnDeactivated.Register(Entity.Brain.CheckBrain);
            }
        }

        //----------------------------------------------------------------------
        public override void OnPush()
        {
            base.OnPush();

            Thought.Every(0.4f).When(NoRallyPoint).Stop();                      // No rally point. Not our responsibility.
            Thought.Every(0.5f).When(TooFarFromRallyPoint).Do(MoveToRallyPoint);// Too far away from rallypoint, move there
            Thought.Every(1.9f).When(MovedBecauseBored).Do(MoveAroundRallyPoint);// Else: Move around

            //This is especially needed on army sets
            Thought.Every(10).Do(BrainRecalculateRallyPoint);

            // Hooks the cost field of the current region so its changes re-run
            // FindEffectiveRallyPoint; OnPop unregisters the same handler from the region it finds
            // then.
            var region = Entity.Region;
            if (region != null)
                region.CostFieldUnitsInHomeRegion.RegisterDirty(CostFieldRecalculateRallyPoint);

            // Seach new rally point
            BrainRecalculateRallyPoint();
            // Counter increment balanced by the Decrement in OnPop.
            Mover.UseBattleSpeedFactor.Increment(null);
        }

        //----------------------------------------------------------------------
        public global::Seltalia.Shared.BrainInstruction Perform()
        {
            // We check every tick if we have a rally point
            var flag = rallyFlag;
            if (flag == null) {
                // Example: a missing flag at AI.Time 20 keeps IsRallied false until 20.5.
                errorWithRallyUntil = AI.Time + 0.5f;
                return Abort();
            }

            // A unit is teleported only when it stands inside the exit teleport's area and the
            // teleport is usable by its owner. If ShouldTeleport still holds after DoTeleport, the
            // unit did not leave the area and BrainDead is returned; otherwise the activity stops.
            // A unit not on the teleport also gets BrainDead.
            if (ShouldTeleport(flag)) {
                flag.ExitTeleport.DoTeleport(Entity);
                if (ShouldTeleport(flag)) {
                    return BrainDead();
                } else {
                    return Stop();
                }

            } else {
                return BrainDead();
            }

        }

        //----------------------------------------------------------------------
        private bool ShouldTeleport(RallyFlag flag)
        {
            // Find if there is a teleport to our rally point
            return flag.ExitTeleport != null && flag.ExitTeleport.Entity.Area.Contains(Entity.Location.Tile)
                   && flag.ExitTeleport.IsUsableBy(Entity.Owner);
        }

        //----------------------------------------------------------------------
        public override void OnPop()
        {
            base.OnPop();

            var region = Entity.Region;
            if (region != null)
                region.CostFieldUnitsInHomeRegion.UnregisterDirty(CostFieldRecalculateRallyPoint);

            Mover.UseBattleSpeedFactor.Decrement(null);
        }

        //----------------------------------------------------------------------
        private void CostFieldRecalculateRallyPoint(TileBounds bounds, ICostField costField)
        {
            rallyPoint = FindEffectiveRallyPoint();
        }

        //----------------------------------------------------------------------
        private BrainInstruction BrainRecalculateRallyPoint()
        {
            rallyPoint = FindEffectiveRallyPoint();
            return null;
        }

        //----------------------------------------------------------------------
        private BrainInstruction MoveToRallyPoint()
        {
            // Pos.Zero comes from FindEffectiveRallyPoint when the owner has no flag.
            if (rallyPoint == Pos.Zero)
                return null;

            var flag = rallyFlag;
            if (flag == null)
                return null;
            return Move(rallyPoint, flag.RallyRange);
        }

        //----------------------------------------------------------------------
        // Move around or not?
        private bool MovedBecauseBored()
        {
            // Only wanders while Performing, and then only when RandomUtil.Next(4) yields 1, so
            // wandering on each 1.9 s check is random and sparse.
            if (!Performing)
                return false;
            return RandomUtil.Next(4) == 1;
        }

        //----------------------------------------------------------------------
        private BrainInstruction MoveAroundRallyPoint()
        {
            if (rallyPoint == Pos.Zero)
                return null;
            var flag = rallyFlag;
            if (flag == null)
                return null;
            // Asks for a free spot for the owner within a full circle of RallyRange around the
            // cached point.
            var arc = ArcSlice.FromCircle(flag.RallyRange);
            return Move(ServerUtils.GetFreeSpot(arc, Entity.Owner, new PosHead(rallyPoint, Heading.Identity)));
        }

        //----------------------------------------------------------------------
        private bool NoRallyPoint()
        {
            return rallyFlag == null;
        }

        //----------------------------------------------------------------------
        // Too far away from rallypoint, move there
        private bool TooFarFromRallyPoint()
        {
            if (rallyPoint == Pos.Zero)
                return false;
            // A fighting unit is never pulled back, however far it has gone.
            if (Entity.Fight.Running)
                return false;
            var flag = rallyFlag;
            if (flag == null)
                return false;
            // The leash is 1.2 times RallyRange. With the default 3.5, the unit walks back only
            // when it is more than 4.2 away.
            return !rallyPoint.InRange(Entity.Location.Position, flag.RallyRange * 1.2f);
        }

        //----------------------------------------------------------------------
        private Pos FindEffectiveRallyPoint()
        {
            var flag = rallyFlag;
            if (flag == null)
                return Pos.Zero;
            var flagPos = flag.Entity.Location.Position;
            // A reachable flag is used directly as the rally point.
            if (Entity.IsReachable(flagPos))
                return flagPos;

            // Otherwise it rallies at a random point on the tile chosen by
            // FindTileBeforeNearestLockedDoorTo.
            Tile tileBeforeNearestLockedDoor = FindTileBeforeNearestLockedDoorTo(Entity.Location.Tile, flagPos.ToTile());
            return tileBeforeNearestLockedDoor.GetRandomPoint();
        }

        //----------------------------------------------------------------------
        private Tile FindTileBeforeNearestLockedDoorTo(Tile from, Tile target)
        {
            // A null path keeps the unit's own tile, and an empty path falls back to the target
            // tile.
            var reversePath = FindReversePath(from, target);
            if (reversePath == null) {
                return from;
            }
            if (reversePath.Count == 0) {
                return target;
            }
            // The loop starts at Count-2, so i+1 is always a valid index. For 5 tiles it checks
            // indices 3, 2, 1, 0; if index 2 is blocked by a door, index 3 is returned. A one-tile
            // path skips the loop and returns index 0.
            for (int i = reversePath.Count - 2; i >= 0; i--) {
                var tile = reversePath[i];
                if (DoorManager.Instance.IsBlockedByDoor(tile)) {
                    return reversePath[i + 1];
                }
            }

            return reversePath[0];
        }

        //----------------------------------------------------------------------
        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo()
                    {  ActivityDescription = Loca.activity_rally, ActivityType = ActivityTypeEn.Rally  };
            }
        }
    }
}
