/*
 * Filter that admits only living, active traps and doors. An entity must carry Trap or Door plus a
 * Gimmick, be alive by Combat.IsAlive, and be neither a hologram nor deactivated. The Gimmick's
 * build and unbuild events trigger re-checks.
 */
namespace Seltalia.Server
{
  public class SkillEntityFilterActiveTrapOrDoor : SkillEntityFilter
  {
    public override bool IsAffected(Entity entity)
    {
      if (!entity.Has<Trap>() && !entity.Has<Door>()) return false;

      var gimmick = entity.Cmp<Gimmick>();
      if (gimmick == null) return false;

      if (!Combat.IsAlive(entity))
      {
        return false;
      }
      if(gimmick.IsHologram || gimmick.Deactivated)
      {
        return false;
      }

      return true;
    }

    public override void RegisterEntityChanges(Entity entity)
    {
      var gimmick = entity.Cmp<Gimmick>();
      if (gimmick != null)
      {
        // Building or unbuilding can change the result, so both events re-run
        // Skill.CheckAffectedUnits. Entities without a Gimmick get no hooks, which matches
        // IsAffected rejecting them.
        gimmick.OnBuild.Register0(Skill.CheckAffectedUnits);
        gimmick.OnUnbuild.Register0(Skill.CheckAffectedUnits);
      }
    }

    public override void UnregisterEntityChanges(Entity entity)
    {
      var gimmick = entity.Cmp<Gimmick>();
      if (gimmick != null)
      {
        gimmick.OnBuild.Unregister(Skill.CheckAffectedUnits);
        gimmick.OnUnbuild.Unregister(Skill.CheckAffectedUnits);
      }
    }
  }
}
