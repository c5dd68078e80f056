/*
 * Moves a unit away from FleeFrom until FleeUntil, one neighbouring tile at a time. OnPush
 * multiplies the mover's speed by Speedup and arms a timed stop, and OnPop divides the speed back,
 * halts the nav agent and forgets visits. PerformAll loops without end: it asks
 * RequestFleePosition for a tile, walks there in a straight line, waits up to three seconds for
 * OnTargetReached, then records the visit. RequestFleePosition prefers the least visited passable
 * neighbours, and among them the ones farthest from FleeFrom.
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
public class UnitFlee : Activity, IActivityPerformAll, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable
{
    /// <summary>
    /// Measured on the AI.Time clock; both the timed stop in OnPush and CanBeUsedAsStartActivity
    /// compare against it.
    /// </summary>
    [Persist, Hidden] public float FleeUntil;
    /// <summary>
    /// OnPush multiplies by this and OnPop divides by it, so the value must stay the same while the
    /// activity is pushed.
    /// </summary>
    [Hidden, Persist] public float Speedup = 2;
    [Hidden, Persist] public Pos FleeFrom;
    [Hidden, Persist] bool targetReached;
    /// <summary>
    /// Counts how many flee steps targeted each tile, keyed through TileComparer; it is emptied in
    /// OnPop.
    /// </summary>
    [Hidden, Persist] Dictionary<SeltaliaAsync.Evil.Tile, int> visits = new Dictionary<SeltaliaAsync.Evil.Tile, int>(SeltaliaAsync.Evil.TileComparer.Default);

    public override void OnPush()
    {
        base.OnPush();

        if (Mover.IsValid())
        {
            Mover.SpeedFactor *= Speedup;
        }

        // Example: FleeUntil 10 and AI.Time 7 stop the activity after 3 seconds; if FleeUntil has
        // already passed, the stop comes after 0.1 seconds.
        Thought.Every(Math.Max(0.1f, FleeUntil - AI.Time)).Stop();
    }

    public IEnumerable<BrainInstruction> PerformAll()
    {
        while (true)
        {
            Tile nextFleePosition = RequestFleePosition();
            // With no usable neighbour, it pauses 0.7 seconds before aborting.
            if (!nextFleePosition.IsValid())
            {
                Log("Could not find position to flee");
                yield return Wait(0.7f);
                yield return Abort();
            }

            Pos rp = nextFleePosition.GetRandomPoint();
            Log("Next flee spot: {0}", rp);
            targetReached = false;
            Entity.Cmp<ServerNavAgent>().MoveDirectLine(rp, 0.1f, OnTargetReached);

            // The budget drops by AI.DeltaTime after each Wait, so a stuck move gives up after
            // about 3 seconds.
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
            // A tile is counted even when the move failed or timed out, so it becomes less
            // preferred next time.
            if (!visits.TryGetValue(nextFleePosition, out count))
            {
                count = 0;
            }
            count++;
            visits[nextFleePosition] = count;
        }
    }

    public override void OnPop()
    {
        base.OnPop();

        if (Mover.IsValid())
        {
            Mover.SpeedFactor /= Speedup;
        }
        Entity.Cmp<ServerNavAgent>().StopMoving();
        visits.Clear();
    }

    Tile RequestFleePosition()
    {
        // get my AE position
        Tile myTile = Entity.Location.Tile;
        TileFieldAccess tf = myTile.GetTileField();
        if (tf == null)
        {
            // Without a tile field, the current tile becomes the target.
            return myTile;
        }

        // find all spots around it, which arent clipped by a wall 
        Tile[] possibleSpots = myTile.EightNeighbours().
            Where(tile =>
                tf.IsDigged(tile) &&
                !DoorManager.Instance.IsBlockedByDoor(tile) &&
                !(
                    tile.X != myTile.X &&
                    tile.Z != myTile.Z &&
                    (
                        !tf.IsDigged(new Tile(myTile.X, tile.Z)) ||
                        !tf.IsDigged(new Tile(tile.X, myTile.Z))
                    )
                )
            ).ToArray();

        // The filter keeps dug, door-free neighbours, and a diagonal only when both orthogonal
        // tiles beside it are dug; from (5,5), the tile (6,6) needs (5,6) and (6,5) dug.
        if (possibleSpots.Length == 0)
        {
            return Tile.Invalid;
        }

        if (possibleSpots.Length == 1)
        {
            return possibleSpots[0];
        }

        // Pos.Zero means there is nothing to flee from, so any candidate will do.
        if (FleeFrom == Pos.Zero)
        {
            return possibleSpots.RandomItem();
        }

        // Example: visit counts 0, 1, 0 keep the two unvisited tiles, ordered from farthest to
        // nearest to FleeFrom.
        int minVisits = possibleSpots.Min(GetVisits);
        Tile[] possibleSpotsWithBestVisitRate = possibleSpots
            .Where(p => GetVisits(p) == minVisits)
            .OrderBy(p => -p.Center.DistanceSq(FleeFrom))
            .ToArray();

        // Each tile is accepted with a 75 percent chance, so the farthest wins about 75 percent of
        // the time and the second about 19 percent; if every roll fails, the farthest is used.
        foreach (Tile t in possibleSpotsWithBestVisitRate)
        {
            if (RandomUtil.NextChance(75))
            {
                return t;
            }
        }
        return possibleSpotsWithBestVisitRate.First();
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

    /// <summary>
    /// The parameter shadows the field, and the field is set to true even on failure so the wait
    /// loop in PerformAll ends early.
    /// </summary>
    void OnTargetReached(bool targetReached)
    {
        if (!targetReached)
        {
            Log("Could not reach target");
        }
        this.targetReached = true;
    }

    public bool CanBeUsedAsStartActivity
    {
        get
        {
            // Usable as a start activity only before FleeUntil and while RtsControlledActivity
            // does not control the entity.
            return
                AI.Time < FleeUntil &&
                !RtsControlledActivity.IsControlled(Entity);
        }
    }

    public int ActivityPriority
    {
        get
        {
            return 300;
        }
    }
}
}
