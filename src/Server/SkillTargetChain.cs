/*
 * Selector that chains from the cast target through up to jumps further Combat entities. Each link
 * is the nearest match to the previous link within requiredDistanceToJump. The links are kept in
 * order in choosenTargets, which is synchronised on start, then cleared and synchronised again on
 * end.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class SkillTargetChain : SkillEntitySelector
  {
    [Persist]
    private SkillEnemyStateEn friendOrFoe;

    [Persist]
    [HiddenIf("FriendOrFoe", "Enemies")]
    private bool canTargetSelf;

    [Persist]
    private int jumps;

    [Persist]
    private float requiredDistanceToJump = 3.0f;

    [Persist, Hidden, Synch]
    private List<Combat> choosenTargets = new List<Combat>();

    public override void OnStartEffect()
    {
      // Without a matching cast target no chain is built, but the empty list is still
      // synchronised.
      if (Skill.Data.Target != null && IsMatch(Skill.Data.Target.Combat))
      {
        Choose(Skill.Data.Target.Combat, jumps);
      }

      Dirty_SkillTargetChain.ChoosenTargets(this, choosenTargets);
    }

    /// <summary>
    /// Test shared by the first link and each jump. The entity must be valid, not the master unless
    /// canTargetSelf is set, not Ignored, and passing the skill's filters. It must also not be
    /// chosen already, be in the master's region and match friendOrFoe.
    /// </summary>
    private bool IsMatch(Combat combat)
    {
      if (!combat.IsValid()) return false;
      if (!canTargetSelf && combat.Entity == Skill.Master) return false;
      if (combat.Ignored) return false;
      if (!Skill.IsAffected(combat.Entity)) return false;
      if (choosenTargets.Contains(combat)) return false;
      if (combat.Entity.Region != Skill.Master.Region) return false;
      if (friendOrFoe == SkillEnemyStateEn.Enemies && !Combat.AreEnemies(Skill.Master, combat.Entity)) return false;
      if (friendOrFoe == SkillEnemyStateEn.Friends && !Combat.AreFriends(Skill.Master, combat.Entity)) return false;
      return true;
    }

    private bool IsMatchAndDistance(Combat combat)
    {
      if (combat.NonThreat) return false;
      if (!IsMatch(combat)) return false;
      if (choosenTargets.Count > 0)
      {
        // Distance is measured from the last chosen link, which Choose has just added, so each
        // jump starts from the current entity.
        if (!combat.Entity.Location.Position.InRange(choosenTargets[choosenTargets.Count - 1].Entity.Location.Position, requiredDistanceToJump))
          return false;
      }

      return true;
    }

    private void Choose(Combat combat, int jumpsLeft)
    {
      Skill.OnTargetEnter(combat.Entity);
      choosenTargets.Add(combat);

      // Recursion counts jumpsLeft down: jumps = 2 gives at most three links, fewer if no
      // candidate matches.
      if (jumpsLeft > 0)
      {
        // Candidates are all Combat components in the world that pass IsMatchAndDistance. Because
        // already chosen links are excluded, the chain never revisits one.
        var nextTarget = BrainUtils.FindNearest(combat.Entity, World.CmpList<Combat>().Where(IsMatchAndDistance), true);
        if (nextTarget != null)
        {
          Choose(nextTarget, jumpsLeft - 1);
        }
      }
    }

    public override void OnEnd()
    {
      base.OnEnd();
      choosenTargets.Clear();
      Dirty_SkillTargetChain.ChoosenTargets(this, choosenTargets);
    }
  }
}
