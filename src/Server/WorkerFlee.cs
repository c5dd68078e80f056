/*
 * Makes a worker run from the nearest hostile Combat, one neighbouring tile per step. Each pass of
 * PerformAll looks up the hunter, decides whether to stop, remembers where the hunter was last
 * seen, and picks the least visited neighbour farthest from it. It then walks there with a
 * three-second limit and counts the step. OnPush multiplies the mover speed by
 * Constants.Instance.WorkerFleeSpeedFactor and resets the step count, and OnPop divides the speed
 * back, stops the nav agent and clears visits.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;
using Seltalia.Server;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
public class WorkerFlee : Activity, IActivityPerformAll, IBrainDescription
{
    /// <summary>
    /// Completed flee steps; OnPush resets it, OnPop does not.
    /// </summary>
    [Hidden, Persist]
    int timesFled = 0;

    /// <summary>
    /// Lets fleeing keep a direction after the hunter is no longer found.
    /// </summary>
    [Persist, Hidden] Pos lastSeenHunterPosition;
    [Persist, Hidden] bool targetReached;
    /// <summary>
    /// With no hunter in sight, fleeing continues until timesFled exceeds this, so the default of 7
    /// gives at least 8 steps.
    /// </summary>
    [Persist] int minTilesFlee = 7;
    [Hidden, Persist] Dictionary<SeltaliaAsync.Evil.Tile, int> visits = new Dictionary<SeltaliaAsync.Evil.Tile, int>(SeltaliaAsync.Evil.TileComparer.Default);

    public override void OnPush()
    {
        base.OnPush();

        Mover.SpeedFactor *= Constants.Instance.WorkerFleeSpeedFactor;

        timesFled = 0;
    }

    public IEnumerable<BrainInstruction> PerformAll()
    {
        while (true)
        {
            // find hunter
            Pos nearestHunter = FindNearestHunter();

            // Example: with no hunter, timesFled 7 keeps going and timesFled 8 ends the activity.
            if (nearestHunter == Pos.Zero && timesFled > minTilesFlee)
            {
                // if no hunter in area -> abort
                Log("Nobody to be afraid of");
                yield break;
            }

            // A hard cap checked before each step, so at most 26 steps are taken whether or not a
            // hunter is present.
            if (timesFled > 25)
            {
                Log("Fled for too long");
                yield break;
            }

            // remember last seen hunter pos
            if (nearestHunter != Pos.Zero)
            {
                // Only a change of position is logged; the stored value is refreshed every time.
                if (lastSeenHunterPosition != nearestHunter)
                {
                    Log("new nearestHunter: {0}", nearestHunter);
                }
                lastSeenHunterPosition = nearestHunter;
            }

            // else flee
            Tile nextFleePosition = RequestFleePosition(nearestHunter);
            if (!nextFleePosition.IsValid())
            {
                Log("Could not find position to flee");
                // Unlike UnitFlee, a dead end ends the activity at once through yield break, with
                // no wait or Abort.
                yield break;
            }

            Pos rp = nextFleePosition.GetRandomPoint();
            Log("Next flee spot: {0}", rp);
            targetReached = false;
            Entity.Cmp<ServerNavAgent>().MoveDirectLine(rp, 0.1f, OnTargetReached);

            // The three seconds count down by AI.DeltaTime per Wait, and a failed move ends the
            // wait through OnTargetReached.
            float timeLeft = 3;
            while (timeLeft > 0)
            {
                yield return Wait();
                if (targetReached)
                {
                    break;
                }
                timeLeft -= AI.DeltaTime;
            }
            if (timeLeft <= 0)
            {
                Log("Time's up");
            }

            // remeber tile visit
            int count;
            if (!visits.TryGetValue(nextFleePosition, out count))
            {
                count = 0;
            }
            count++;
            visits[nextFleePosition] = count;
            // Timed-out steps count too, so the 25-step cap still applies when the worker is
            // stuck.
            timesFled++;
        }
    }

    public override void OnPop()
    {
        // Undoes the OnPush speed change before base.OnPop runs, the reverse of the order in
        // OnPush.
        Mover.SpeedFactor /= Constants.Instance.WorkerFleeSpeedFactor;
        Entity.Cmp<ServerNavAgent>().StopMoving();
        visits.Clear();
        base.OnPop();
    }

    /// <summary>
    /// The flag is set even when the target was not reached, so the wait loop stops early.
    /// </summary>
    void OnTargetReached(bool targetReached)
    {
        if (!targetReached)
        {
            Log("Could not reach target");
        }
        this.targetReached = true;
    }

    Tile RequestFleePosition(Pos nearestHunter)
    {
        // get my AE position
        Tile myTile = Entity.Location.Tile;
        TileFieldAccess tf = myTile.GetTileField();

        // find all spots around it, which aren't clipped by a wall 
        Tile[] possibleSpots = myTile.EightNeighbours().
            Where(tile =>
            {
                return
                    tf.IsDigged(tile) &&
                    !DoorManager.Instance.IsBlockedByDoor(tile) &&
                    !(
                        tile.X != myTile.X &&
                        tile.Z != myTile.Z &&
                        (
                            !tf.IsDigged(new Tile(myTile.X, tile.Z)) ||
                            !tf.IsDigged(new Tile(tile.X, myTile.Z))
                        )
                    );
            }).ToArray();

        // The candidate filter above keeps dug, door-free tiles, and a diagonal only when both
        // orthogonal tiles beside it are dug.
        if (possibleSpots.Length == 0)
        {
            return Tile.Invalid;
        }

        // calc furthest 
        // select a AE tile i havent been recently, using farest distance from hunter..
        // every time i hit it.. increase count for this tile..

        Pos fleeFrom = nearestHunter;
        // With no current hunter, it flees from the last seen spot, and picks a random tile only
        // when no hunter was ever seen.
        if (fleeFrom == Pos.Zero)
        {
            fleeFrom = lastSeenHunterPosition;
        }
        if (fleeFrom == Pos.Zero)
        {
            return possibleSpots.RandomItem();
        }

        // Example: visit counts 2, 0, 0 keep the two unvisited tiles, and the one with the
        // greatest squared distance from fleeFrom is chosen.
        int minVisits = possibleSpots.Min(GetVisits);

        // No random stuff, goto the least visited AE furthest from the hunter
        return possibleSpots
            .Where(p => GetVisits(p) == minVisits)
            .OrderBy(p => -p.Center.DistanceSq(fleeFrom))
            .First();
    }

    /// <summary>
    /// Only combatants that can attack this worker and list it among their enemies count; the
    /// nearest is found by squared distance, and Pos.Zero is returned when none qualify.
    /// </summary>
    Pos FindNearestHunter()
    {
        Pos myPos = Entity.Location.Position;
        Combat me = Entity.Combat;
        Combat hunter = World.CmpList<Combat>().
            Where(c =>
                c.CanAttack(me) &&
                c.Enemies.Contains(me)
            ).MinItem(c => { return c.Entity.Location.Position.DistanceSq(myPos); });
        return hunter == null ? Pos.Zero : hunter.Entity.Location.Position;
    }

    int GetVisits(Tile tile)
    {
        int result;
        if (!visits.TryGetValue(tile, out result))
        {
            return 0;
        }
        return result;
    }

    public ActivityInfo ActivityInfo
    {
        get
        {
            return new ActivityInfo()
            {
                ActivityDescription = Loca.activity_flee,
                ActivityType = ActivityTypeEn.WorkerFlee,
            };
        }
    }
}
}
