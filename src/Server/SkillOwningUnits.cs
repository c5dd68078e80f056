/*
 * Selector that targets every Unit belonging to the owner of the component's Entity. Existing
 * units are entered when the effect starts, and new ones arrive through the Unit.Created
 * subscription, which is held until OnEnd.
 */
namespace Seltalia.Server
{
  public class SkillOwningUnits : SkillEntitySelector
  {
    public override void OnStartEffect()
    {
      base.OnStartEffect();

      foreach (var unit in World.CmpList<Unit>(Entity.Owner))
      {
        RegisterUnit(unit);
      }

      Unit.Created.Register(RegisterUnit);
    }

    private void RegisterUnit(Unit unit)
    {
      // Skips entities the skill already tracks, so a unit found at start and again through
      // Created is not entered twice.
      if (Skill.affectedEntities.Contains(unit.Entity) || Skill.possibleAffected.Contains(unit.Entity))
        return;

      if (unit.Entity.Owner == Entity.Owner)
      {
        Skill.OnTargetEnter(unit.Entity);
      }
    }

    public override void OnEnd()
    {
      Unit.Created.Unregister(RegisterUnit);
    }
  } 
}
