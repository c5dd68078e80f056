/*
 * Selector that, when the effect starts, enters only the skill's master as target.
 */
namespace Seltalia.Server
{
  public class SkillCasterOnly : SkillEntitySelector
  {
    public override void OnStartEffect()
    {
      base.OnStartEffect();

      Skill.OnTargetEnter(Skill.Master);
    }
  }
}
