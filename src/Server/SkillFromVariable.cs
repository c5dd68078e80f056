/*
 * Selector that takes its targets from a global script variable holding a List<Entity>, read from
 * the world's ScriptManager. When the effect starts, every valid entry is entered as a target and
 * each invalid entry is reported through Fail. CouldPerform can gate casting on whether all listed
 * entities, or at least one, pass Skill.IsAffected.
 */
using System.Collections.Generic;
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class SkillFromVariable : SkillEntitySelector, ISkillCouldPerform
  {
    /// <summary>
    /// All requires every valid entry to be affected, One requires at least one, and DoesntMatter
    /// applies no gate.
    /// </summary>
    public enum AffectedEn
    {
      All,
      One,
      DoesntMatter
    }

    [Persist, GlobalScriptVariable(Type = typeof (List<Entity>))]
    public string unitVariable;

    [Persist]
    private AffectedEn onlyCastSkillWhenAffected;

    #region Implementation of ISkillCouldPerform

    public LocaContext CouldPerform(Skill.SkillData data)
    {
      // In DoesntMatter mode the list is not looked up at all.
      if (onlyCastSkillWhenAffected == AffectedEn.DoesntMatter)
      {
        return LocaContext.Null;
      }
      var list = World.Cmp<ScriptManager>().GetValue<List<Entity>>(unitVariable);
      Assert(list != null, "SkillFromVariable of {0} needs the global variable {1}", Skill, unitVariable);
      // Invalid entries are skipped in both modes. With One, the first affected entry returns
      // Loca.Null at once; with All, the first unaffected entry returns the invalid-target error.
      // Leaving the loop means All found no unaffected entry, which includes an empty or missing
      // list, so it passes; One found no affected entry, so it fails. Example: One with entries
      // [unaffected, affected] returns Loca.Null at the second entry.
      if (list != null)
      {
        foreach (var entity in list)
        {
          if (!entity.IsValid()) continue;

          var isAffected = Skill.IsAffected(entity);
          if (onlyCastSkillWhenAffected == AffectedEn.One)
          {
            if (isAffected)
            {
              return Loca.Null;
            }
          }

          if (onlyCastSkillWhenAffected == AffectedEn.All)
          {
            if (!isAffected)
            {
              return Loca.casterror_invalid_target;
            }
          }
        }
      }

      return onlyCastSkillWhenAffected == AffectedEn.All ? Loca.Null : Loca.casterror_invalid_target;
    }

    #endregion

    public override void OnStartEffect()
    {
      base.OnStartEffect();
      var list = World.Cmp<ScriptManager>().GetValue<List<Entity>>(unitVariable);
      Assert(list != null, "SkillFromVariable of {0} needs the global variable {1}", Skill, unitVariable);
      if (list != null)
      {
        foreach (var entity in list)
        {
          // An invalid entry is reported and skipped, so the rest of the list is still targeted.
          if (!entity.IsValid())
          {
            Fail("SkillFromVariable found an invalid entry {0}. If this is BossNaga fight, investigate!", entity);
            continue;
          }

          Skill.OnTargetEnter(entity);
        }
      }
    }
  }
}
