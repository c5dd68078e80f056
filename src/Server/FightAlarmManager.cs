/*
 * Periodically finds fights involving the owner's home-region combatants and sends nearby mobile
 * attackers toward them. CheckFights gathers the living enemies of qualifying units and the units
 * able to respond, then floods outward over dug tiles from every defender those enemies are
 * fighting, with a budget set by the defender's kind. Each responder standing inside the flooded
 * area gets the enemy positions through FightAlerted.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using static Seltalia.Shared.Updater;
using Loca = Seltalia.Shared.Loca;
using SeltaliaAsync.Evil;
using SeltaliaAsync;

namespace Seltalia.Server
{
  /// <summary>
  /// Alerts nearby fighters of the home region to running fights
  /// </summary>
  public class FightAlarmManager : ManagerComponent<FightAlarmManager>, IComponentCreationCallback
  {
    private Region home;
    private TileFieldAccess tileField;

    /// <summary>
    /// The periodic check is scheduled only on fresh creation and only when the owner has a home
    /// region with a tile field.
    /// </summary>
    public void OnEndCreate(bool isNewCreated)
    {
      home = Region.GetHomeRegion(Entity.Owner);
      tileField = home == null ? null : home.TileField;

      if (isNewCreated && home != null && tileField != null)
      {
        AI.Updater.AddPeriodicEvent(CheckFights, Constants.Instance.FightAlarmInterval);
      }
    }

    private void CheckFights(float timeLeft, TimedEvent timedEvent)
    {
      var activeEnemies = new HashSet<Combat>();
      var allAttackers = new HashSet<Entity>();
      var fightPositionsHashSet = new HashSet<Pos>(new EvilGenericComparer<Pos>(
        (left, right) => left.GetHashCode().CompareTo(right.GetHashCode()),
        (left, right) => left == right));

      foreach (var me in World.CmpList<Combat>(Entity.Owner))
      {
        if (me.Entity.Region != home || me.Entity.IgnoresHomeRoom())
          continue; // monster is not in my caring area

        // Only units with one of these three components count, and this filter also decides who
        // may become a responder below.
        if (!me.Entity.Has<InformEnterDungeon>() && !me.Entity.Has<DungeonHeart>() && !me.Entity.Has<SignalHorn>())
          continue;

        foreach (var enemy in me.Enemies)
        {
          if (!enemy.IsValid())
          {
            // An invalid enemy ends the whole check for this period after being removed from the
            // fight, so no alerts change until the next run.
            this.Fail("Illegal enemy {1} of {0}. Call Jordan.", me, enemy);
            me.LeaveFightWithCombat(enemy);
            return;
          }
          if (!enemy.Alive)
            continue;

          activeEnemies.Add(enemy);
          fightPositionsHashSet.Add(enemy.Entity.Location.Position);
        }

        // A responder needs a brain, a mover that is not immobilized, and an attack.
        if (!me.Entity.Has<Brain>()) continue;
        var mover = me.Entity.Cmp<Mover>();
        if (mover == null || mover.Immobilized == true) continue;
        if (!me.Entity.Has<Attack>()) continue;
        allAttackers.Add(me.Entity);
      }

      // With no responder or no fight, every alert of this owner is cleared.
      if (allAttackers.Count == 0 || fightPositionsHashSet.Count == 0)
      {
        foreach (var alerted in World.CmpList<FightAlerted>(Entity.Owner))
          alerted.SetFightPositions(null);

        return;
      }

      // find all tiles in 'distance'
      var distances = new Dictionary<Tile, float>(TileComparer.Default);
      var currentSet = new Queue<Tile>();

      // distance to heart/guard room
      foreach (var enemy in activeEnemies)
      {
        foreach (var defender in enemy.Enemies)
        {
          var expectedDistance = 0f;

          if (defender.Entity.Has<DungeonHeart>())
          {
            expectedDistance = Constants.Instance.FightAlarmDistanceHeart;
          }
          else
          {
            var horn = defender.Entity.Cmp<SignalHorn>();
            if (horn != null)
            {
              expectedDistance = Constants.Instance.FightAlarmDistanceGuardRoom;
            }
          }

          if (expectedDistance == 0)
            expectedDistance = Constants.Instance.FightAlarmDistanceNormal;

          var tile = defender.Entity.Location.Tile;

          float currentDist;
          if (!distances.TryGetValue(tile, out currentDist))
          {
            distances[tile] = expectedDistance;
            currentSet.Enqueue(tile);
          }
          else if (currentDist < expectedDistance)
          {
            distances[tile] = expectedDistance;
          }
        }
      }

      var diagDist = MathEx.Sqrt(3 * 3f);
      // iterate fight area
      while (currentSet.Count > 0)
      {
        var currentTile = currentSet.Dequeue();

        float value = distances[currentTile];
        foreach (var currentNeightbour in currentTile.EightNeighbours())
        {
          if (!tileField.IsDigged(currentNeightbour))
            continue;

          float distance;

          // Each step costs 3 when straight or diagDist when diagonal. E.g. a budget of 10 gives
          // 7, 4 and 1 over three straight steps; the tile at 1 is still queued, but its neighbors
          // would get -2 and are dropped.
          if (currentNeightbour.X == currentTile.X || currentNeightbour.Z == currentTile.Z)
            distance = value - 3f;
          else distance = value - diagDist;

          if (distance > 0)
          {
            float oldDistance;
            // A tile is expanded again only when reached with a larger budget than before, which
            // bounds the flood.
            if (!distances.TryGetValue(currentNeightbour, out oldDistance) || oldDistance < distance)
            {
              distances[currentNeightbour] = distance;
            }
            else
              continue;
          }

          // Tiles left with less than 1 are recorded but not expanded, and tiles blocked by a door
          // are recorded but not passed through.
          if (distance < 1)
            continue;

          if (DoorManager.Instance.IsBlockedByDoor(currentNeightbour))
            continue;

          currentSet.Enqueue(currentNeightbour);
        }
      }

      {
        var fightPositions = fightPositionsHashSet.ToList();

        // This clears alerts of this owner for anyone who is not a current responder.
        // Responders outside the flooded area keep whatever alert they already had.
        foreach (var alerted in World.CmpList<FightAlerted>(Entity.Owner))
        {
          if (!allAttackers.Contains(alerted.Entity))
            alerted.SetFightPositions(null);
        }

        foreach (var attacker in allAttackers)
        {
          // Only the responder's current tile is tested, so a unit standing just outside the flood
          // gets no new alert.
          if (distances.ContainsKey(attacker.Location.Tile))
            attacker.CmpOrAdd<FightAlerted>().SetFightPositions(fightPositions);
        }
      }
    }
  }
}
