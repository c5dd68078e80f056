/*
 * Single-target skill that, once a second while running, enters close combat enemies of its
 * affected entities as new targets. The periodic CheckSpread event is added on start and removed
 * on end. A buff template, when set, removes tracked targets lacking that buff and excludes
 * enemies already carrying it.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
  /// <summary>
  /// While the skill runs, every second tries to spread it to the close combat enemies of the affected targets
  /// </summary>
  public class SkillSpreadInCloseCombatFromOneTarget : SkillSingleTarget
  {
    [Persist, EvilRequireComponent(typeof (Buff))]
    private EntityTemplate onlySpreadToUnitsWithoutBuff;

    /// <summary>
    /// Passed to RandomUtil.NextChance once per enemy per tick.
    /// </summary>
    [Persist]
    private float spreadChanceEverySecond = 50;

    public override void OnStartEffect()
    {
      base.OnStartEffect();
      AI.Updater.AddPeriodicEvent(CheckSpread, 1);
    }

    public override void OnEnd()
    {
      base.OnEnd();

      AI.Updater.RemoveEvent(CheckSpread);
    }

    private void CheckSpread(float timeLeft, Updater.TimedEvent timedEvent)
    {
      if (!Skill.Running)
      {
        // Once the skill is no longer running, the event's interval is zeroed and nothing else
        // happens this tick.
        timedEvent.Interval = 0.0f;
        return;
      }

      if (onlySpreadToUnitsWithoutBuff != null)
      {
        // Walks from the end so the loop stays correct if OnTargetLeft removes the entry from the
        // list.
        for (int i = Skill.affectedEntities.Count - 1; i >= 0; i--)
        {
          var entity = Skill.affectedEntities[i];
          if(!BuffManager.HasBuff(entity, onlySpreadToUnitsWithoutBuff))
          {
            Skill.OnTargetLeft(entity);
          }
        }
        for (int i = Skill.possibleAffected.Count - 1; i >= 0; i--)
        {
          var entity = Skill.possibleAffected[i];
          if (!BuffManager.HasBuff(entity, onlySpreadToUnitsWithoutBuff))
          {
            Skill.OnTargetLeft(entity);
          }
        }
      }
      
      // Targets are collected into a set first, so affectedEntities is not changed while it is
      // enumerated. An enemy next to two affected entities is also entered only once. Each enemy
      // rolls separately: A with close combat enemies B and C at chance 50 gains zero, one or two
      // targets this tick.
      var newTargets = new HashSet<Entity>();
      foreach (var entity in Skill.affectedEntities)
      {
        if (entity.Combat == null)
          continue;

        foreach (var enemy in entity.Combat.CloseCombatEnemies)
        {
          if (RandomUtil.NextChance(spreadChanceEverySecond))
          {
            if (onlySpreadToUnitsWithoutBuff != null && BuffManager.HasBuff(enemy.Entity, onlySpreadToUnitsWithoutBuff))
              continue;

            newTargets.Add(enemy.Entity);
          }
        }
      }

      foreach (var newTarget in newTargets)
      {
        // Targets that are already tracked are left first, so the following OnTargetEnter starts
        // them afresh.
        if (Skill.affectedEntities.Contains(newTarget) || Skill.possibleAffected.Contains(newTarget))
        {
          Skill.OnTargetLeft(newTarget);
        }

        Skill.OnTargetEnter(newTarget);
      }
    }
  }
}
