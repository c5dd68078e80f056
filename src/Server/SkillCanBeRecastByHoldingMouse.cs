/*
 * Skill component whose only behaviour is loca: GetLoca yields one custom entry at Other priority,
 * using the ui_overlay_spell_stayincastmodus_keyboard_title text.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class SkillCanBeRecastByHoldingMouse : SkillComponent, IComponentSynch, ISkillHasLoca
  {
    static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
    {
      yield return SkillLocaEffect.GetCustom(SkillLocaPrio.Other, Loca.ui_overlay_spell_stayincastmodus_keyboard_title);
    }
  }
}
