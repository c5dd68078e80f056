/*
 * Selector that targets the entity in Skill.Data.Target. CouldPerform rejects a cast whose given
 * target fails Skill.IsAffected; a null target passes the check.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class SkillSingleTarget : SkillEntitySelector, ISkillCouldPerform
  {
    public LocaContext CouldPerform(Skill.SkillData data)
    {
      if (data.Target != null && !Skill.IsAffected(data.Target))
      {
        return Loca.casterror_invalid_target;
      }

      return LocaContext.Null;
    }

    public override void OnStartEffect()
    {
      base.OnStartEffect();

      Skill.OnTargetEnter(Skill.Data.Target);
    }
  }
}
