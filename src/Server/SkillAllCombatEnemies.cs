/*
 * Selector that, when the effect starts, enters each combat enemy of the skill's master as a
 * target. With onlyCloseCombat set, it enters only the enemies in close combat with the master.
 */
namespace Seltalia.Server
{
  public class SkillAllCombatEnemies : SkillEntitySelector
  {
    [Persist]
    private bool onlyCloseCombat;

    public override void OnStartEffect()
    {
      base.OnStartEffect();

      foreach (var combat in Skill.Master.Combat.Enemies)
      {
        if (onlyCloseCombat && !Skill.Master.Combat.InCloseCombatWith(combat)) continue;

        Skill.OnTargetEnter(combat.Entity);
      }
    }
  }
}
