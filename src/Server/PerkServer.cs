/*
 * Decides whether a perk may be applied to a unit, and tracks per-category perk XP and levels.
 * Each constraint component is paired with a constraint class, and that class reads its setting
 * from the component template's default values. PerkLevelUp adds XP in ReceiveXP and calls
 * DoLevelUp each time a threshold from the owner's PerkManager is reached. Each level-up may
 * return a basic perk, which is recorded in basicBuffs so ApplyPerksAgain can replay it on
 * creation and after UpgradeMonsterTo. Changes reach clients through SetDirty with the synch ids
 * that subclasses supply, and nothing happens until OnEndCreate has cached the PerkManager.
 */
using System;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
/// <summary>
/// The entity must be ranged
/// </summary>
[EntityTemplateLogic(typeof(IPerkConstraint), typeof(PerkOnlyRangedConstraint))]
public class PerkOnlyRanged : IComponent, IValidatableObject
{
    public Entity Entity { get; private set; }
}

public class PerkOnlyRangedConstraint : IPerkConstraint
{
    /// <summary>
    /// A unit passes if its own attack is ranged, or else if its fight activity's attack skill
    /// entity has SkillRangeDistance. A missing attack, activity or skill falls through to false.
    /// </summary>
    public bool CanApply(Entity unit, IComponentTemplate component)
    {
        var att = unit.Attack;
        if (att != null && att.IsRanged)
            return true;

        var fightactivity = unit.Cmp<FightActivity>();
        var skill = fightactivity == null ? null : fightactivity.AttackSkill;
        if (skill != null && skill.Entity.Has<SkillRangeDistance>())
            return true;

        return false;
    }
}


/// <summary>
/// The entity must have a specific set of monster spawn types, specified by "AllowedTypes"
/// </summary>
[EntityTemplateLogic(typeof(IPerkConstraint), typeof(PerkOnlyHordeTypesConstraint))]
public class PerkOnlyMonsterTypes : IComponent, IValidatableObject
{
    [Persist, MonsterSpawnIndex] private int[] allowedTypes;
    public Entity Entity { get; private set; }
}

public class PerkOnlyHordeTypesConstraint : IPerkConstraint
{
    public bool CanApply(Entity unit, IComponentTemplate component)
    {
        var hir = unit.Cmp<HiringInfo>();
        if (hir == null)
            return false;
        // Units without HiringInfo never qualify. Example: with AllowedTypes {2, 5}, a unit with
        // spawn index 5 passes and one with index 3 fails.
        return component.GetDefaultValue<int[]>("AllowedTypes").Contains(hir.MonsterSpawnIndex);
    }
}


/// <summary>
/// The entity must be a specific template
/// </summary>
[EntityTemplateLogic(typeof(IPerkConstraint), typeof(PerkOnlySpecificTemplateConstraint))]
public class PerkOnlySpecificTemplate : IComponent, IValidatableObject
{
    [Persist] private EntityTemplate allowedTemplate;
    public Entity Entity { get; private set; }
}

public class PerkOnlySpecificTemplateConstraint : IPerkConstraint
{
    public bool CanApply(Entity unit, IComponentTemplate component)
    {
        // The template to compare against comes from the component template's "AllowedTemplate"
        // default, not from an instance field.
        return unit.Template.IsA(component.GetDefaultValue<EntityTemplate>("AllowedTemplate"));
    }
}



public abstract class PerkLevelUp : IMonsterUpgraded, IComponent, IComponentCreationCallback, IValidatableObject
{
    [Persist, Description("Current perk level (starts at 0)")] protected int level;
    [Hidden, Persist, Description("Index in the PerkManager-category list")] protected int categoryIndex;
    [Hidden, Persist, Description("Current XP")] public float xp;

    /// <summary>
    /// These are recomputed by UpdateXpForNextLevel and synced to clients; -1 means the maximum
    /// level has been reached.
    /// </summary>
    [NonSerialized] protected float xpForNextLevel;
    [NonSerialized] protected float xpForCurrentLevel;

    protected abstract ushort levelSynchId { get; }
    protected abstract ushort xpSynchId { get; }
    protected abstract ushort xpForNextLevelSynchId { get; }
    protected abstract ushort xpForCurrentLevelSynchId { get; }
    protected abstract ushort basicBuffsSynchId { get; }
    protected abstract FloatingNumber floatingNumber { get; }

    public Entity Entity { get; private set; }

    public int Level
    {
        get { return level; }
    }

    [EvilRequireComponent(typeof(PerkName))]
    [Persist]
    protected System.Collections.Generic.List<EntityTemplate> basicBuffs = new System.Collections.Generic.List<EntityTemplate>();

    [NonSerialized]
    private PerkManager perkManager;

    /// <summary>
    /// Returns early until UpdateCache has found a PerkManager. When a PlayerStats manager exists,
    /// the amount is scaled by GlobalXpFactor.
    /// </summary>
    public void ReceiveXP(float amount, bool showFloatingNumber = false)
    {
        if (perkManager == null)
            return;

        var e = Entity.GetManager<PlayerStats>();
        if (e != null) amount *= e.GlobalXpFactor;

        while (amount > 0 && level < perkManager.MaxLevel)
        {
            var toNext = perkManager.GetXpNeededForLevelUp(categoryIndex, level);
            // Thresholds are compared with the running xp total, which is never reset, so they act
            // as cumulative totals. Example: xp 40, threshold 100, amount 150: 190 reaches 100, so
            // amount becomes 90, xp becomes 100 and the level rises. With a next threshold of 250,
            // 100 + 90 stays below it, so xp ends at 190. At MaxLevel the loop exits and any
            // remaining amount is dropped.
            if (amount + xp < toNext)
            {
                xp += amount;
                NOMServer.Instance.SetDirty(this, xpSynchId, xp);
                if (showFloatingNumber)
                    RPopup.FloatingNumberOn(Entity, amount, FloatingNumber.XP);
                break;
            }

            // the level ups are stored seperatelly for each perk category
            amount -= toNext - xp;
            xp = toNext;
            NOMServer.Instance.SetDirty(this, xpSynchId, xp);
            DoLevelUp();
        }
    }

    private void UpdateXpForNextLevel()
    {
        if (perkManager == null)
            return;

        // This is the threshold that was crossed to reach the current level. Level 0 has 0, and
        // level 3 uses the threshold for level 2.
        xpForCurrentLevel = level == 0 ? 0 : (level - 1 >= perkManager.MaxLevel ? -1 /* = max level reached */ : perkManager.GetXpNeededForLevelUp(categoryIndex, level - 1));
        NOMServer.Instance.SetDirty(this, xpForCurrentLevelSynchId, xpForCurrentLevel);

        xpForNextLevel = (level >= perkManager.MaxLevel ? -1 /* = max level reached */ : perkManager.GetXpNeededForLevelUp(categoryIndex, level));
        NOMServer.Instance.SetDirty(this, xpForNextLevelSynchId, xpForNextLevel);
    }

    /// <summary>
    /// The level is raised and synced, and the thresholds are refreshed, before the manager is
    /// asked for a perk. A perk it returns is appended to basicBuffs so it can be replayed later.
    /// </summary>
    protected virtual void DoLevelUp()
    {
        level++;
        NOMServer.Instance.SetDirty(this, levelSynchId, level);
        RPopup.FloatingNumberOn(Entity, 1, floatingNumber);
        UpdateXpForNextLevel(); // update the xp that is needed for the next level on client

        var manager = Entity.GetManager<PerkManager>();
        if (manager == null)
            return;

        // this will trigger DoLevelUp for the PerkLevelUp components (in perks) and return the perk (if one was applied)
        var basicPerk = manager.DoLevelUp(categoryIndex, Entity);
        if (basicPerk != null)
        {
            // basicBuffs can be null here, because UpgradeMonsterTo copies a null list as null.
            if (basicBuffs == null)
                basicBuffs = new System.Collections.Generic.List<EntityTemplate>();
            basicBuffs.Add(basicPerk);
            NOMServer.Instance.SetDirty(this, basicBuffsSynchId, basicBuffs);
        }
    }

    /// <summary>
    /// Re-runs the manager's DoLevelUp overload for each recorded perk, restoring their effects
    /// without changing level or XP.
    /// </summary>
    private void ApplyPerksAgain()
    {
        if (perkManager == null)
            return;

        if (basicBuffs != null)
            foreach (var perk in basicBuffs)
                perkManager.DoLevelUp(categoryIndex, perk, Entity);
    }

    public virtual void OnEndCreate(bool isNewCreated)
    {
        // The cache is refreshed on every creation. Hooking owner changes and replaying perks
        // happen only for newly created entities, and the hook keeps perkManager pointing at the
        // current owner's manager.
        UpdateCache();
        if (isNewCreated)
        {
            Entity.OnOwnerChanged.Register0(UpdateCache);
            ApplyPerksAgain();
        }
    }

    private void UpdateCache()
    {
        perkManager = Entity.GetManager<PerkManager>();
        UpdateXpForNextLevel();
    }

    /// <summary>
    /// Finds or adds a component of this same subclass on the target entity. It copies level, xp
    /// and a separate copy of basicBuffs, then replays the perks there.
    /// </summary>
    public void UpgradeMonsterTo(Entity e)
    {
        var comp = (PerkLevelUp)e.CmpOrAdd(GetType());
        comp.level = level;
        comp.xp = xp;

        if (basicBuffs != null)
            comp.basicBuffs = basicBuffs.ToList();
        else
            comp.basicBuffs = null;
        NOMServer.Instance.SetDirty(comp, basicBuffsSynchId, basicBuffs);   // this has to be synced manually, since the PerkLevelUp component is not [Synch]

        comp.ApplyPerksAgain();
    }
}
}
