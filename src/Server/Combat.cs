/*
 * Holds an entity's server-side combat state (health, armor, shield, status flags, enemy set) and
 * resolves incoming damage. Damage arrives through ReceiveDamage, either directly or from the
 * per-second damage-over-time tick. ReceiveDamage raises DealDamage on the attacker and
 * AttackReceived on this defender, and handlers may veto through the shared DamageData. It then
 * computes the final amount against vulnerabilities, armor and shield, updates DamageTaken, enters
 * a fight with the attacker and calls OnDied once health runs out. Health is stored only as
 * DamageTaken against MaxHealth, so Health, HealthPercent and Alive are derived from those two
 * values. Regeneration, out-of-combat regeneration, damage over time and shield decay are
 * registered on AI.Updater when their value turns nonzero and removed or stopped at zero. Charm
 * buffs stack casters in buffableOwner, whose last entry overrides the owner that AreEnemies
 * compares.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;

#endregion


namespace Seltalia.Server
{
  /// <summary>
  /// CloseCombatTracker is auto-added because OnEndCreate fetches it into cctracker, and
  /// InCloseCombatWith and CloseCombatEnemies dereference that field.
  /// </summary>
  [NoDynamicAdd]
  [RequireValidOwner]
  [AutoAddComponent(typeof (CloseCombatTracker))]
  [AutoAddComponent(typeof (IsSeenBy))]
  [AutoAddComponent(typeof (RCombatClient))]
  public class Combat : IComponent, IComponentCreationCallback, IValidatableObject
  {
    #region Misc

    /// <summary>
    /// One instance per attack, passed by reference to DealDamage and AttackReceived handlers;
    /// ReceiveDamage reads its flags after raising those events, so handlers can change how the
    /// attack resolves.
    /// </summary>
    public class DamageData
    {
      // The attacking unit
      public Combat Attacker;

      // How much damage the attack causes
      public Damage Damage;

      // Does ignore the damage, but attacker is still getting notified.
      public bool IgnoreDamage;

      // Ignores the whole attack. The defender's events do not fire.
      public bool IgnoreAttack;

      // No visualization of damage, effects, and motion from getting hit
      public bool NoVisualization;

      /// <summary>
      /// Forwarded unchanged to Damage.Calculate together with armor and shield.
      /// </summary>
      public float TrueDamage;

      /// <summary>
      /// Without this flag, an attack on a defender whose Ignored flag is active returns before any
      /// defender-side event or damage.
      /// </summary>
      public bool CanDamageIgnored;

      /// <summary>
      /// Copied from the attacker's CriticalHitChance by the two-argument ReceiveDamage, or 0
      /// without an attacker; the ConvertCritIntoDps path divides it by 100, so it is read as a
      /// percentage.
      /// </summary>
      public float CriticalHitChance;
    }

    /// <summary>
    /// Many members dereference Entity without a null check.
    /// </summary>
    public Entity Entity { get; private set; }

    #endregion

    #region Behavior

    #region Properties

    [Synch]
    [Persist]
    [Description("Absolut value of the damage that gets absorbed on each attack.")]
    private float armor;

    [Buffable]
    [Additive]
    public float Armor
    {
      get { return armor; }
      // Writes through ServerUtils.Set with this property's id instead of assigning the field
      // directly.
      set { ServerUtils.Set(this, 43461, ref this.armor, value); }
    }

    /// <summary>
    /// The only stored health value: Health is MaxHealth minus this, and the unit is alive while
    /// this is below MaxHealth.
    /// </summary>
    [Description("Damage already taken so far. If 0, the entity is in good shape!")]
    [Persist]
    private float damageTaken;

    public float DamageTaken
    {
      get { return damageTaken; }
      private set
      {
        // Clamped to 0..MaxHealth, so overhealing stops at full health: 10 taken minus 30 healed
        // gives -20, stored as 0. Marking Health and Alive dirty on every write keeps both synced.
        damageTaken = (value).Clamp(0, MaxHealth);
        Dirty_Combat.Health(this, Health);
        Dirty_Combat.Alive(this, Alive);
      }
    }

    [Persist]
    [Hidden]
    public bool NoDamageVisualization;

    [Hidden]
    [Persist]
    public bool ShowInvulnerableAsImmuneText;

    /// <summary>
    /// Multiplicative buff factor handed to Damage.Calculate; 1 leaves incoming damage unchanged.
    /// </summary>
    [Multiplicative]
    [Buffable]
    private float damageReceivingBonusFactor = 1f;

    [Persist]
    [Description("Maximum available health to the unit.")]
    [Synch]
    [Multiplicative]
    private float maxHealth = 100f;

    [Buffable]
    [Multiplicative]
    public float MaxHealth
    {
      get { return maxHealth; }
      set
      {
        // The setter keeps the remaining health fraction while alive. For example, at maxHealth
        // 100 with 40 taken (60 health), setting 200 gives damageTaken = 200 - max(1, 200*60/100)
        // = 80, so health becomes 120, still 60%.
        if (value == maxHealth) return;
        bool dead = !Alive;
        if (!dead)
          damageTaken = value - Math.Max(1, value*(maxHealth - DamageTaken)/maxHealth);
        maxHealth = value;
        // A dead unit stays dead: damageTaken is set to the new maximum so Alive remains false.
        if (dead) damageTaken = value; // kill if dead
        Dirty_Combat.MaxHealth(this, maxHealth);
        Dirty_Combat.Health(this, Health);
      }
    }

    [Hidden]
    [Additive]
    [Persist]
    private float maxHealthPerkBonusFactor = 1f;

    /// <summary>
    /// A change of the perk factor rescales MaxHealth by new/old. For example, MaxHealth 100 with
    /// factor 1 becoming 1.2 gives 120, and going back to 1 gives 120*1/1.2 = 100.
    /// </summary>
    [Buffable]
    private float MaxHealthPerkBonusFactor
    {
      get { return this.maxHealthPerkBonusFactor; }
      set
      {
        if (this.maxHealthPerkBonusFactor != value)
        {
          this.MaxHealth *= value/this.maxHealthPerkBonusFactor;
        }
        this.maxHealthPerkBonusFactor = value;
      }
    }

    /// <summary>
    /// Each RefCountedBool flag is exposed through With(this, name) and tested as a bool, e.g. if
    /// (Invulnerable).
    /// </summary>
    [Description("Unit participates in combat, get attacked as normal but no actual damage is substracted.")]
    [Persist]
    private readonly RefCountedBool invulnerable = new RefCountedBool();

    /// <summary>
    /// While active, ReceiveDamage still raises events, shows popups and starts the fight, but
    /// subtracts no health; Kill returns immediately.
    /// </summary>
    [Buffable]
    public RefCountedBool Invulnerable
    {
      get { return invulnerable.With(this, "Invulnerable"); }
    }

    [Description("Unit participates in combat, gets attacked as normal, but attacks will never decrease Health to 0.")]
    [Persist]
    private readonly RefCountedBool unkillable = new RefCountedBool();

    /// <summary>
    /// ReceiveDamage caps DamageTaken at MaxHealth - 1 while this is active, and Kill stops at the
    /// same value.
    /// </summary>
    [Buffable]
    public RefCountedBool Unkillable
    {
      get { return unkillable.With(this, "Unkillable"); }
    }

    [Synch]
    [Description("Unit can not be attacked by other units at all and can not receive attacks or damage.")]
    [Persist]
    private readonly RefCountedBool ignored = new RefCountedBool();

    /// <summary>
    /// Active Ignored makes CanAttack return false for this unit as defender, and, unless the
    /// caller opts out, as attacker. ReceiveDamage skips it unless CanDamageIgnored is set.
    /// OnPickup and OnPutdown increment and decrement it in pairs.
    /// </summary>
    [Buffable]
    public RefCountedBool Ignored
    {
      get { return ignored.With(this, "Ignored", synchId: 64472); }
    }

    [Hidden]
    [Persist]
    [Description("Unit is within a detector field which negates invisibility.")]
    private readonly RefCountedBool detected = new RefCountedBool();

    /// <summary>
    /// Detected and Invisible are combined by OnDetectedChanged into isInvisible; an active
    /// Detected cancels invisibility.
    /// </summary>
    [Buffable]
    public RefCountedBool Detected
    {
      get { return detected.With(this, "Detected"); }
    }

    [Persist]
    [Hidden]
    [Description("Unit is not visible and targetable by normal means. The Unit still receives damage (e.g. splash damage).")]
    private readonly RefCountedBool invisible = new RefCountedBool();

    [Buffable]
    public RefCountedBool Invisible
    {
      get { return invisible.With(this, "Invisible"); }
    }

    /// <summary>
    /// Derived as Invisible &amp;&amp; !Detected and synced; CanAttack refuses any defender for
    /// which this is true.
    /// </summary>
    [Synch]
    private bool isInvisible;

    public bool IsInvisible
    {
      get { return isInvisible; }
    }

    [Synch]
    [Hidden]
    [Description("Use invisible shader on this unit.")]
    [Persist]
    private bool isGhost;

    public bool IsGhost
    {
      get { return isGhost; }
    }

    [Persist]
    [Description("If set, this unit is not attacked on sight by the AI (sheeps, bunnies, beer barrels, doors..)")]
    private readonly RefCountedBool nonThreat = new RefCountedBool();

    public RefCountedBool NonThreat
    {
      get { return nonThreat.With(this, "NonThreat"); }
    }

    [Buffable]
    [Additive]
    [Persist]
    public float CriticalHitChance;

    [Hidden]
    [Description("When true, AI will always try to attack this target first.")]
    [Persist]
    private readonly RefCountedBool isPreferredTarget = new RefCountedBool();

    [Buffable]
    public RefCountedBool IsPreferredTarget
    {
      get { return isPreferredTarget.With(this, "IsPreferredTarget"); }
    }

    /// <summary>
    /// While active, the critical roll in ReceiveDamage is skipped and critMod stays 1.
    /// </summary>
    [Persist]
    private readonly RefCountedBool cannotReceiveCriticalHits = new RefCountedBool();

    [Buffable]
    private RefCountedBool CannotReceiveCriticalHits
    {
      get { return this.cannotReceiveCriticalHits.With(this, "CannotReceiveCriticalHits"); }
    }

    [Hidden]
    [Description("Regeneration in Health per second.")]
    [Persist]
    float regenerationRate;

    [Buffable]
    public float RegenerationRate
    {
      get { return regenerationRate; }
      set
      {
        // The tick is added only on a 0-to-nonzero transition and removed only on nonzero-to-0, so
        // changing between two nonzero rates keeps the single existing registration.
        if (regenerationRate == value) return;

        if (regenerationRate == 0 && value != 0)
          AI.Updater.AddPeriodicEvent(OnRegeneration, 1);
        else if (regenerationRate != 0 && value == 0)
          AI.Updater.RemoveEvent(OnRegeneration);

        regenerationRate = value;
      }
    }

    /// <summary>
    /// Applied once per second. A positive rate heals, e.g. rate 5 with 12 taken leaves 7 and shows
    /// +5. A negative rate raises DamageTaken, skips the healing guards below, and can kill the
    /// unit with no killer.
    /// </summary>
    void OnRegeneration(float timeLeft, Updater.TimedEvent timedEvent)
    {
      if (!Alive)
        return;

      // A zero rate ends the periodic event through Interval = 0.
      if (regenerationRate == 0)
        timedEvent.Interval = 0;

      // Only healing is blocked by full health or PreventHealing; negative rates always apply.
      if (regenerationRate > 0)
      {
        if (DamageTaken <= 0 || PreventHealing)
          return;
      }

      float before = DamageTaken;
      DamageTaken -= regenerationRate;
      float diff = before - DamageTaken;

      // The popup shows only when at least 1 health actually changed upward, so fractional rates
      // or heals clamped near full show nothing.
      if (diff >= 1)
        RPopup.FloatingNumberOn(Entity, diff, FloatingNumber.Health);

      if (!Alive)
        OnDied(null);
    }

    [Hidden]
    [Description("Regeneration in Health per second but only 'outside of combat'.")]
    [Persist]
    private float regenerationRateOutsideCombat;

    /// <summary>
    /// Set to AI.Time at the end of each ReceiveDamage call that passes the early returns.
    /// </summary>
    [Hidden]
    [Persist]
    public float LastTimeDamaged;

    [Hidden]
    [Persist]
    public Combat LastAttacker;

    [Buffable]
    [Synch]
    [Persist]
    public Aspect vulnerabilities;

    /// <summary>
    /// Never below 30: aggro radius 10 gives 30, and 20 gives 40.
    /// </summary>
    public float ExtendedAggroRange
    {
      get { return Math.Max(30, AggroRadius*2); }
    }

    [Persist]
    private float aggroRadius = 10f;

    public float AggroRadius
    {
      get { return aggroRadius; }
      set
      {
        if (aggroRadius == value) return;
        aggroRadius = value;
        // Raised only on an actual change, because equal values return early.
        OnAggroRadiusChanged.Raise();
      }
    }

    public EventRegistrar OnAggroRadiusChanged
    {
      get { return new EventRegistrar(this, "OnAggroRadiusChanged"); }
    }

    /// <summary>
    /// Filled in OnEndCreate and not serialized; the close-combat helpers need OnEndCreate to have
    /// run first.
    /// </summary>
    [NonSerialized]
    private CloseCombatTracker cctracker;

    /// <summary>
    /// Split evenly among all beneficiaries in OnDied.
    /// </summary>
    [Persist]
    [Description("The total amount of XP attacker gets (distributed) when defeating this monster.")]
    public float WorthXp;


    /// <summary>
    /// Scheduled with AddTimedEvent, and its handler sets Interval = 1 itself each tick.
    /// ReceiveDamage restarts it with a delay, so healing resumes only after a pause without hits.
    /// </summary>
    [Buffable]
    [Additive]
    public float RegenerationRateOutsideCombat
    {
      get { return regenerationRateOutsideCombat; }
      set
      {
        this.Assert(value >= 0, "Negative RegenerationRateOutsideCombat is not implemented.");

        if (regenerationRateOutsideCombat == value) return;

        if (regenerationRateOutsideCombat == 0 && value != 0)
          AI.Updater.AddTimedEvent(OnRegenerationOutsideCombat, 1);
        else if (regenerationRateOutsideCombat != 0 && value == 0)
          AI.Updater.RemoveEvent(OnRegenerationOutsideCombat);

        regenerationRateOutsideCombat = value;
      }
    }

    /// <summary>
    /// Heals only a damaged, living unit with healing allowed, and shows no popup, unlike
    /// OnRegeneration.
    /// </summary>
    private void OnRegenerationOutsideCombat(float timeLeft, Updater.TimedEvent timedEvent)
    {
      this.Assert(regenerationRateOutsideCombat >= 0, "Negative RegenerationRateOutsideCombat is not implemented.");

      if (regenerationRateOutsideCombat <= 0)
      {
        timedEvent.Interval = 0;
        return;
      }

      if (DamageTaken > 0 && !PreventHealing && Alive)
        DamageTaken -= regenerationRateOutsideCombat;

      timedEvent.Interval = 1;
    }

    /// <summary>
    /// Removing before re-adding replaces any pending tick, so each hit pushes the next
    /// out-of-combat heal back by RegenerationOutsideCombatDelay.
    /// </summary>
    private void RestartRegenerationOutsideCombat()
    {
      AI.Updater.RemoveEvent(OnRegenerationOutsideCombat);
      AI.Updater.AddTimedEvent(OnRegenerationOutsideCombat, Constants.Instance.RegenerationOutsideCombatDelay);
    }

    /// <summary>
    /// damageOverTime and damageOverTimeSources are parallel lists indexed together. Duplicates are
    /// allowed and each ticks separately; only the first entry registers the shared periodic tick.
    /// </summary>
    public void AddDamageOverTime(Damage damage, Entity attacker)
    {
      damageOverTime.Add(damage);
      damageOverTimeSources.Add(attacker);

      if (damageOverTime.Count == 1)
        AI.Updater.AddPeriodicEvent(OnDamageOverTime, 1);
    }

    public void RemoveDamageOverTime(Damage damage, Entity attacker)
    {
      // Invalid attackers are treated as null on both sides of the comparison, so a DoT whose
      // source has been destroyed can still be matched and removed.
      if (!attacker.IsValid()) attacker = null;

      int index = -1;
      for (int i = 0; i < damageOverTime.Count; i++)
      {
        if (!damageOverTimeSources[i].IsValid())
          damageOverTimeSources[i] = null;

        // Only the first matching entry is removed, leaving one copy per call when duplicates
        // exist.
        if (damageOverTime[i].Equals(damage) && damageOverTimeSources[i] == attacker)
        {
          index = i;
          break;
        }
      }

      // No match reports through Fail with both list contents and leaves the lists unchanged.
      if (index == -1)
      {
        this.Fail("Could not find DoT to remove: {0}, attacker {1}. Current DoT's: {2} with {3}", damage, attacker, string.Join("\n", damageOverTime.Select(d => d.ToString()).ToArray()), string.Join("\n", damageOverTimeSources.Select(d => d != null ? d.ToString() : "null").ToArray()));
        return;
      }

      damageOverTime.RemoveAt(index);
      damageOverTimeSources.RemoveAt(index);

      // The tick is removed only when the last DoT goes.
      if (damageOverTime.Count == 0)
        AI.Updater.RemoveEvent(OnDamageOverTime);
    }

    /// <summary>
    /// Each second, every DoT entry is applied through ReceiveDamage.
    /// </summary>
    void OnDamageOverTime(float timeLeft, Updater.TimedEvent timedEvent)
    {
      // Iterates backwards and re-checks i against Count, because handlers raised inside
      // ReceiveDamage may call RemoveDamageOverTime and shrink the lists.
      for (int i = damageOverTime.Count - 1; i >= 0; --i)
      {
        if (i >= damageOverTime.Count)
          continue;

        Combat attacker = null;
        // The credited attacker is the source's own Combat or, if it has none, the Combat of the
        // Master of its Skill component.
        if (i < damageOverTimeSources.Count && damageOverTimeSources[i].IsValid())
        {
          attacker = damageOverTimeSources[i].Combat;
          if (attacker == null)
          {
            Skill skill = damageOverTimeSources[i].Cmp<Skill>();
            if (skill != null && skill.Master != null)
              attacker = skill.Master.Combat;
          }
        }

        if (attacker != null)
        {
          // With an attacker, the damage is scaled by Attack.GetDamageFactor; without one, the raw
          // damage applies and no fight is started.
          ReceiveDamage(attacker, damageOverTime[i]*Attack.GetDamageFactor(attacker.Entity));
        }
        else
        {
          ReceiveDamage(null, damageOverTime[i]);
        }
      }

      // Ends the periodic event once all DoTs have been removed.
      if (damageOverTime.Count == 0)
      {
        timedEvent.Interval = 0;
      }
    }

    [Hidden]
    [Persist]
    [Description("Damage over time that is applied every second.")]
    [Buffable]
    private List<Damage> damageOverTime = new List<Damage>();

    /// <summary>
    /// Parallel to damageOverTime; entries can be null after RemoveDamageOverTime clears invalid
    /// sources.
    /// </summary>
    [Hidden]
    [Persist]
    private List<Entity> damageOverTimeSources = new List<Entity>();

    [Hidden]
    [Persist]
    [Synch]
    private readonly RefCountedBool stunned = new RefCountedBool();

    /// <summary>
    /// OnEndCreate registers the brain's CheckBrain on activation of this flag.
    /// </summary>
    [Buffable(BuffPartCategoriesEn.Slow)]
    public RefCountedBool Stunned
    {
      get { return stunned.With(this, "Stunned", synchId: 28057); }
    }

    // Events
    public delegate void DiedFn(Combat victim, Combat killer);

    /// <summary>
    /// Raised by OnDied; the killer is null for deaths from regeneration, cheat kills and calls to
    /// Kill() without an attacker.
    /// </summary>
    public EventRegistrar<DiedFn, Combat, Combat> Died
    {
      get { return new EventRegistrar<DiedFn, Combat, Combat>(this, "Died"); }
    }

    public EventRegistrar<EventManager.SenderOnly<Combat>, Combat> Revived
    {
      get { return new EventRegistrar<EventManager.SenderOnly<Combat>, Combat>(this, "Revived"); }
    }

    public EventRegistrar<Action<Entity, Entity>, Entity, Entity> OwnerChangedByBuff
    {
      get { return new EventRegistrar<Action<Entity, Entity>, Entity, Entity>(this, "OwnerChangedByBuff"); }
    }

    /// <summary>
    /// Used by both AttackReceived, on the defender, and DealDamage, on the attacker, which receive
    /// the same DamageData instance.
    /// </summary>
    public delegate void AttackReceivedFn(DamageData data, Combat defender);

    public EventRegistrar<AttackReceivedFn, DamageData, Combat> AttackReceived
    {
      get { return new EventRegistrar<AttackReceivedFn, DamageData, Combat>(this, "AttackReceived"); }
    }

    public delegate void DamageReceivedFn(Combat attacker, float amount);

    /// <summary>
    /// The amount is the health actually removed, i.e. damage clipped to the remaining health;
    /// under Invulnerable or IgnoreDamage it is the full computed damage.
    /// </summary>
    public EventRegistrar<DamageReceivedFn, Combat, float> DamageReceived
    {
      get { return new EventRegistrar<DamageReceivedFn, Combat, float>(this, "DamageReceived"); }
    }

    public EventRegistrar<AttackReceivedFn, DamageData, Combat> DealDamage
    {
      get { return new EventRegistrar<AttackReceivedFn, DamageData, Combat>(this, "DealDamage"); }
    }

    public delegate void BecameEnemyOfSomeoneFn(Combat newEnemy);

    public EventRegistrar<BecameEnemyOfSomeoneFn, Combat> BecameEnemyOfSomeone
    {
      get { return new EventRegistrar<BecameEnemyOfSomeoneFn, Combat>(this, "BecameEnemyOfSomeone"); }
    }

    public delegate void OnEnterCloseCombatWithFn(Combat other);

    public EventRegistrar<OnEnterCloseCombatWithFn, Combat> OnEnterCloseCombatWith
    {
      get { return new EventRegistrar<OnEnterCloseCombatWithFn, Combat>(this, "OnEnterCloseCombatWith"); }
    }

    /// <summary>
    /// Raised on the attacker inside EnterFightWith; a veto keeps this unit from adding the
    /// attacker as an enemy.
    /// </summary>
    public EventRegistrar<EventManager.SenderVetoable<Combat>, Combat, EventManager.Veto> OnShouldEnemyAcceptMe
    {
      get { return new EventRegistrar<EventManager.SenderVetoable<Combat>, Combat, EventManager.Veto>(this, "OnShouldEnemyAcceptMe"); }
    }

    public delegate void OnIAcceptTheEnemyFn(Combat enemy, EventManager.Veto veto);

    public EventRegistrar<OnIAcceptTheEnemyFn, Combat, EventManager.Veto> OnIAcceptTheEnemy
    {
      get { return new EventRegistrar<OnIAcceptTheEnemyFn, Combat, EventManager.Veto>(this, "OnIAcceptTheEnemy"); }
    }

    /// <summary>
    /// Raised when HasEnemies drops from true to false through LeaveFightWith or
    /// LeaveFightWithEveryone; LeaveFightWithCombat alone never raises it.
    /// </summary>
    public EventRegistrar OnLastEnemyGone
    {
      get { return new EventRegistrar(this, "OnLastEnemyGone"); }
    }

    [Hidden]
    [Persist]
    [Constant]
    public bool AutoAttackDoors = true;

    #endregion

    #region Combat State

    [Synch]
    [Persist]
    [Hidden]
    private readonly RefCountedBool weaponDrawn = new RefCountedBool();

    public RefCountedBool WeaponDrawn
    {
      get { return weaponDrawn.With(this, "WeaponDrawn", synchId: 1780); }
    }

    /// <summary>
    /// Blocks healing from both regeneration ticks and blocks Revive; negative regeneration still
    /// drains.
    /// </summary>
    [Hidden]
    [Persist]
    private readonly RefCountedBool preventHealing = new RefCountedBool();

    [Buffable]
    public RefCountedBool PreventHealing
    {
      get { return preventHealing.With(this, "PreventHealing"); }
    }

    [Persist]
    [Hidden]
    private readonly RefCountedBool preventRevive = new RefCountedBool();

    [Buffable]
    public RefCountedBool PreventRevive
    {
      get { return preventRevive.With(this, "PreventRevive"); }
    }

    /// <summary>
    /// Returns the live set itself.
    /// </summary>
    public IEnumerable<Combat> Enemies
    {
      get { return enemies; }
    }

    [Hidden]
    [Persist]
    private readonly HashSet<Combat> enemies = new HashSet<Combat>();

    public bool HasEnemies
    {
      get { return enemies.Count > 0; }
    }

    #endregion

    #region Public Interface

    [Synch]
    [Buffable]
    public float Health
    {
      // Derived; e.g. MaxHealth 100 with 75 taken gives 25.
      get { return MaxHealth - DamageTaken; }
      set
      {
        // Health 0 is rejected here, so death goes through Kill or damage, which also run OnDied.
        // Values above MaxHealth end up as 0 damage after the DamageTaken clamp.
        this.Assert(value > 0, "You must not 'kill' someone by setting Health to 0. Consult Alex for a replacement strategy how to properly kill entities");
        DamageTaken = MaxHealth - value;
      }
    }

    public float HealthPercent
    {
      get { return Health*100f/MaxHealth; }
      set
      {
        this.Assert(value > 0, "You must not 'kill' someone by setting HealthPercent to 0. Consult Alex for a replacement strategy how to properly kill entities");
        // E.g. 40% with MaxHealth 200 sets DamageTaken to (1 - 0.4) * 200 = 120.
        DamageTaken = (1f - value/100)*MaxHealth;
      }
    }

    [Buffable]
    public float HealthWithFloatingNumbers
    {
      get { return Health; }
      set
      {
        float oldHealth = Health;
        Health = value;
        float diff = Health - oldHealth;
        // A rise of at least 1 shows a heal number and a drop of more than 1 a damage number;
        // smaller changes, including exactly -1, show nothing.
        if (diff >= 1)
          RPopup.FloatingNumberOn(Entity, diff, FloatingNumber.Health);
        else if (diff < -1)
          RPopup.CombatDamageOn(Entity, -diff, DamageTypeEn.Normal);
      }
    }

    [Hidden]
    [Persist]
    private float shield;

    [Buffable]
    [Additive]
    public float Shield
    {
      get { return shield; }
      set
      {
        // Any nonzero change removes and re-adds the decay event, restarting its one-second
        // cadence; setting 0 removes it.
        if (value == shield) return;
        if (shield != 0)
          AI.Updater.RemoveEvent(DegenerateShield);
        shield = value;
        if (shield != 0)
          AI.Updater.AddPeriodicEvent(DegenerateShield, 1);
      }
    }

    /// <summary>
    /// Each second the shield loses 10%, at least 1: 50 becomes 45, then 40.5, while 5 becomes 4
    /// because the 0.5 reduction is raised to 1. It writes the field directly, bypassing the
    /// setter, and ends the event at 0.
    /// </summary>
    void DegenerateShield(float timeLeft, Updater.TimedEvent timedEvent)
    {
      float reduction = shield*0.1f;
      if (reduction < 1)
        reduction = 1;
      shield = Math.Max(0, shield - reduction);
      if (shield == 0)
        timedEvent.Interval = 0;
    }

    [Synch]
    public bool Alive
    {
      // While Unkillable is active, damage stops at MaxHealth - 1, so this stays true.
      get { return DamageTaken < MaxHealth; }
    }

    #endregion

    #region Helpers

    public bool IsVulnerable(Aspect aspect)
    {
      // True when the aspect shares any flag with vulnerabilities.
      return (vulnerabilities & aspect) != 0;
    }

    #endregion


    #endregion

    #region BuffableOwner

    /// <summary>
    /// Stack of charm casters; the last entry decides CharmedOwner, and the list is null when
    /// empty.
    /// </summary>
    [Hidden]
    [Persist]
    [Buffable(BuffPartCategoriesEn.Charm)]
    private List<Entity> buffableOwner;

    /// <summary>
    /// Each added caster increments PreventPicking once, which the removal methods later decrement
    /// once per entry.
    /// </summary>
    private void AddBuffableOwner(Entity caster)
    {
      buffableOwner = buffableOwner ?? new List<Entity>();
      buffableOwner.Add(caster);

      if (Entity.Pickup != null)
        Entity.Pickup.PreventPicking.Increment("AddBuffableOwner");

      // if buffableOwner, then stop fighting others and don't accept new fights
      foreach (Combat enemy in Seltalia.Server.World.CmpList<Combat>())
        enemy.LeaveFightWithCombat(this);

      // Every Combat in the world drops this unit as an enemy, and this unit drops all of its own,
      // so a charmed unit starts with no fights. This scans the whole world's Combat list.
      LeaveFightWithEveryone();

      OwnerChangedByBuff.Raise(caster, Entity);
    }


    /// <summary>
    /// Removes the first occurrence of the caster. CheckBrain runs only when the removed entry was
    /// the last one, i.e. the one controlling CharmedOwner: with [A, B], removing B (index 1, count
    /// now 1) checks the brain, while removing A (index 0, count now 1) does not.
    /// </summary>
    private void RemoveBuffableOwner(Entity caster)
    {
      if (buffableOwner == null)
        return;

      int index = buffableOwner.IndexOf(caster);
      if (index == -1)
        return;

      buffableOwner.RemoveAt(index);

      if (Entity.Pickup != null)
        Entity.Pickup.PreventPicking.Decrement("AddBuffableOwner");

      if (index == buffableOwner.Count && Entity.Brain != null)
        Entity.Brain.CheckBrain();

      if (buffableOwner != null && buffableOwner.Count == 0)
        buffableOwner = null;

      OwnerChangedByBuff.Raise(caster, Entity);
    }

    /// <summary>
    /// Decrements PreventPicking once per stacked entry to balance the increments from
    /// AddBuffableOwner, then drops all casters at once.
    /// </summary>
    private void ClearBuffableOwner(Entity caster)
    {
      if (buffableOwner != null)
      {
        int index = 0;
        for (; index < buffableOwner.Count; index++)
        {
          if (Entity.Pickup != null)
            Entity.Pickup.PreventPicking.Decrement("AddBuffableOwner");
        }

        buffableOwner = null;

        if (Entity.Brain != null)
          Entity.Brain.CheckBrain();

        OwnerChangedByBuff.Raise(caster, Entity);
      }
    }

    public static bool IsCharmed(Entity entity)
    {
      Combat combat = entity.Combat;
      if (combat == null)
        return false;

      return combat.buffableOwner != null && combat.buffableOwner.Count > 0;
    }

    public OwnerEn CharmedOwner
    {
      get
      {
        // With no charm the entity's own owner applies; otherwise the owner of the most recently
        // added caster does.
        return buffableOwner == null || buffableOwner.Count == 0 ? Entity.Owner : buffableOwner[buffableOwner.Count - 1].Owner;
      }
    }

    #endregion

    #region Callbacks

    public void OnEndCreate(bool isNewCreated)
    {
      // Fetched on every creation. The registrations below run only for newly created components,
      // so they are not added twice.
      cctracker = Entity.Cmp<CloseCombatTracker>();

      if (isNewCreated)
      {
        if (Entity.Brain != null)
          Stunned.OnActivated.Register(Entity.Brain.CheckBrain);

        EvilHandPickup pickup = Entity.Cmp<EvilHandPickup>();
        if (pickup != null)
        {
          pickup.Pickup.Register0(OnPickup);
          pickup.Putdown.Register0(OnPutdown);
        }

        if (damageOverTime.Count > 0)
        {
          // damageOverTime is persisted, so a restored list needs its tick; removing first avoids
          // a second registration.
          AI.Updater.RemoveEvent(OnDamageOverTime);
          AI.Updater.AddPeriodicEvent(OnDamageOverTime, 1);
        }

        if (regenerationRate != 0)
          AI.Updater.AddPeriodicEvent(OnRegeneration, 1);

        if (regenerationRateOutsideCombat != 0)
          AI.Updater.AddTimedEvent(OnRegenerationOutsideCombat, 1);

        // register for invisibility/detection changes
        Detected.OnActivated.Register(OnDetectedChanged);
        Detected.OnDeactivated.Register(OnDetectedChanged);
        Invisible.OnActivated.Register(OnDetectedChanged);
        Invisible.OnDeactivated.Register(OnDetectedChanged);
        // Initial call so isInvisible matches the flags' current state before any change event
        // fires.
        OnDetectedChanged();
      }
    }

    private void OnDetectedChanged()
    {
      ServerUtils.Set(this, 19881, ref isInvisible, Invisible && !Detected);
    }

    void OnPutdown()
    {
      Ignored.Decrement(this);
    }

    /// <summary>
    /// A unit that is picked up becomes Ignored and drops all enemies; OnPutdown undoes the Ignored
    /// increment.
    /// </summary>
    void OnPickup()
    {
      Ignored.Increment(this);
      LeaveFightWithEveryone();
    }

    #endregion

    #region Operators

    // is the combat friendly to attack defender
    public bool CanAttack(Combat defender)
    {
      // A null defender cannot be attacked.
      return defender == null ? false : CanAttack(this.Entity, defender.Entity);
    }

    public static bool CanAttack(Entity self, Entity defender)
    {
      return CanAttack(self, defender, true);
    }

    /// <summary>
    /// Checks run in this order: null entities, a defender owned by UnPossessed0 or
    /// NeutralPlayer16, AreEnemies, then the defender's Ignored, alive and invisible state, then
    /// the attacker's. Entities without Combat skip the state checks, so a plain obstacle of an
    /// enemy owner is attackable.
    /// </summary>
    public static bool CanAttack(Entity self, Entity defender, bool attackerMustNotBeIgnored)
    {
      if (self == null || defender == null) return false;

      OwnerEn owner = defender.Owner;
      if (owner == OwnerEn.UnPossessed0 || owner == OwnerEn.NeutralPlayer16) return false;

      if (!AreEnemies(self, defender)) return false;

      Combat defenderCombat = defender.Combat;
      if (defenderCombat != null)
      {
        if (defenderCombat.Ignored) return false;
        if (!defenderCombat.Alive) return false;
        if (defenderCombat.IsInvisible) return false;
      }

      Combat attackerCombat = self.Combat;
      if (attackerCombat != null)
      {
        // Passing false lets an Ignored attacker, for example one being carried, still count as
        // able to attack.
        if (attackerMustNotBeIgnored && attackerCombat.Ignored) return false;
        if (!attackerCombat.Alive) return false;
      }
      return true;
    }

    #endregion

    #region Main

    /// <summary>
    /// Skips the Invulnerable, Ignored, Alive and Unkillable checks that Kill applies, and
    /// visualizes the current Health as one hit.
    /// </summary>
    public void _Cheat_AlwaysKill()
    {
      // to ensure crit/death visualization we need to deal as much damage as the unit has at once
      RHealthBasedAttachments.ReceiveCombatDamage(this.Entity, null, Health, isCrit: false); // visualize the kill with maximum damage
      DamageTaken = MaxHealth;
      OnDied(null);
    }

    public void Kill()
    {
      Kill(null);
    }

    public void Kill(Combat attacker)
    {
      // No effect on invulnerable, ignored or already dead units.
      if (Invulnerable || Ignored || !Alive) return;
      RHealthBasedAttachments.ReceiveCombatDamage(this.Entity, attacker.IsValid() ? attacker.Entity : null, Health, isCrit: false); // visualize the kill with maximum damage
      DamageTaken = Unkillable ? MaxHealth - 1 : MaxHealth;
      OnDied(attacker);
    }

    public void Revive()
    {
      Revive(0f);
    }

    /// <summary>
    /// Only a dead unit revives, and not while PreventHealing or PreventRevive is active. A value
    /// of 0 or less revives at exactly 1 health; otherwise, e.g. 50% of MaxHealth 200 leaves 100
    /// health.
    /// </summary>
    public void Revive(float withHealthPercent)
    {
      if (this.PreventHealing || this.PreventRevive)
        return;

      if (Alive)
        return;

      if (withHealthPercent <= 0)
        Health = 1;
      else HealthPercent = withHealthPercent;
      this.Entity.Log("Revived with {0}% health", withHealthPercent);
      Revived.Raise(this);
    }

    public void ReceiveDamage(Combat attacker, Damage damage)
    {
      DamageData data = new DamageData();
      data.Damage = damage;
      data.Attacker = attacker;
      // The crit chance comes from the attacker, or is 0 without one.
      data.CriticalHitChance = attacker != null ? attacker.CriticalHitChance : 0;
      ReceiveDamage(data);
    }

    public void ReceiveDamage(DamageData data)
    {
      // The attacker is replaced first, so every later step, events, aggro and XP, sees the result
      // of FindRealAttacker.
      data.Attacker = SummonedMonster.FindRealAttacker(data.Attacker);

      // DealDamage fires even if the attack is then ignored or the defender is ignored or dead.
      if (data.Attacker != null)
        data.Attacker.DealDamage.Raise(data, this);

      if (data.IgnoreAttack)
        return;

      if (Ignored && !data.CanDamageIgnored)
        return;

      if (!Alive)
        return;

      // AttackReceived handlers may set IgnoreAttack, so it is checked a second time after the
      // event.
      AttackReceived.Raise(data, this);

      if (data.IgnoreAttack)
        return;

      if (regenerationRateOutsideCombat != 0)
        RestartRegenerationOutsideCombat();

      // A successful roll multiplies by CriticalHitMultiplier unless this unit cannot receive
      // crits.
      float critMod = CannotReceiveCriticalHits == false && RandomUtil.NextChance(data.CriticalHitChance) ? Constants.Instance.CriticalHitMultiplier : 1;

      if (CombatTestGlobalSettings.ConvertCritIntoDps)
        critMod = 1;

      // Calculate reduces the shield by reference; absorbed is the difference, e.g. shield 30 left
      // at 10 means 20 absorbed. The attacker's BonusAspects are passed only when it has an Attack
      // component.
      float remainingShield = Shield;
      bool damageAbsorbed;
      float damage = data.Damage.Calculate(vulnerabilities, critMod, Armor, data.TrueDamage, damageReceivingBonusFactor, (data.Attacker == null ? null : data.Attacker.Entity.Attack) != null ? data.Attacker.Entity.Attack.BonusAspects : default(Damage), ref remainingShield, out damageAbsorbed);
      float absorbed = Shield - remainingShield;
      Shield = remainingShield;

      // In this test mode the crit roll is replaced by a fixed factor: chance 20 and multiplier 2
      // give damage * (0.2 + 1) * (2 - 1) = 1.2 times.
      if (CombatTestGlobalSettings.ConvertCritIntoDps && CannotReceiveCriticalHits == false)
        damage *= (data.CriticalHitChance/100f + 1)*(Constants.Instance.CriticalHitMultiplier - 1);
      
      // This is result of the attack
      float result = damage;

      if (damage > 0)
      {
        // result is clipped to the remaining health, e.g. health 15 and damage 40 gives 15.
        // DamageTaken is capped at MaxHealth, or MaxHealth - 1 while Unkillable.
        if (!Invulnerable && !data.IgnoreDamage)
        {
          //select minimal between attack result, and remaining health
          result = Math.Min(Health, damage);
          
          // Take Damage
          DamageTaken = Math.Min(damage + DamageTaken, MaxHealth - (Unkillable ? 1 : 0));
        }

        // don't show damage for poisons and such
        if (!data.NoVisualization && !NoDamageVisualization)
        {
          // Invulnerable units show the immune text only when ShowInvulnerableAsImmuneText is set;
          // otherwise the damage number appears even though no health was lost.
          if (Invulnerable && ShowInvulnerableAsImmuneText)
            RPopup.FloatingTextOn(Entity, Loca.floating_immune);
          else
            RPopup.CombatDamageOn(Entity, damage, critMod > 1 ? DamageTypeEn.Critical : DamageTypeEn.Normal);
        }

        // The hit visualization runs even when NoVisualization suppresses the popup.
        RHealthBasedAttachments.ReceiveCombatDamage(this.Entity, data.Attacker.IsValid() ? data.Attacker.Entity : null, damage, isCrit: critMod != 1);
      }
      else if (absorbed > 0 && !data.NoVisualization && !NoDamageVisualization)
      {
        RPopup.CombatDamageOn(Entity, absorbed, DamageTypeEn.Shield);
      }

      // Aggro starts only when the attacker's effective owner differs from this entity's own
      // owner, so hits from the same owner start no fight.
      if (data.Attacker != null && data.Attacker.CharmedOwner != Entity.Owner)
      {
        // start aggro
        EnterFightWith(data.Attacker);
      }

      // Raised before the death check, so handlers see the hit before OnDied runs.
      DamageReceived.Raise(data.Attacker, result);

      if (!Alive)
        OnDied(data.Attacker);

      LastTimeDamaged = AI.Time;
      LastAttacker = data.Attacker;
    } // -- ReceiveDamage

    /// <summary>
    /// Combat mode enter fight
    /// </summary>
    /// <param name="attacker"></param>
    public void EnterFightWith(Combat attacker)
    {
      // Already-known enemies return early, which also ends the raid recursion below.
      if (attacker == null || enemies.Contains(attacker))
        return;

      // does the attacker accept the defender?
      EventManager.Veto sendVeto = new EventManager.Veto();
      // The attacker's veto is asked first, then this unit's own.
      attacker.OnShouldEnemyAcceptMe.Raise(this, sendVeto);
      if (sendVeto.vetoed)
        return;

      // does the defender accept the attacker?
      EventManager.Veto receiveVeto = new EventManager.Veto();
      OnIAcceptTheEnemy.Raise(attacker, receiveVeto);
      if (receiveVeto.vetoed)
        return;

      if (enemies.Add(attacker))
      {
        this.Entity.Log("EnterFightWith {0}", attacker);

        // The registration removes the attacker from this unit's enemies when its entity is
        // destroyed.
        attacker.Entity.OnBeforeDestroyed.Register(LeaveFightWith);

        // let all party members get angry
        RaidMember raidMember = Entity.Cmp<RaidMember>();
        // Each raid member enters the same fight. Because the attacker is already in this set, the
        // recursive calls back to this unit return at the Contains check.
        if (raidMember != null && raidMember.Raid != null)
        {
          foreach (RaidMember member in raidMember.Members)
          {
            if (member.Entity.Combat != null)
              member.Entity.Combat.EnterFightWith(attacker);
          }
        }

        attacker.BecameEnemyOfSomeone.Raise(this);
      }
    } // -- EnterFightWith

    #region LeaveEnterFight

    /// <summary>
    /// Also the OnBeforeDestroyed handler registered in EnterFightWith.
    /// </summary>
    public void LeaveFightWith(Entity attacker)
    {
      bool hadEnemies = HasEnemies;
      LeaveFightWithCombat(attacker.Combat);
      
      // Removal can only shrink the set, so a change in HasEnemies means the last enemy just left.
      if (hadEnemies != HasEnemies)
        OnLastEnemyGone.Raise();
    }

    /// <summary>
    /// Combat mode leave fight
    /// </summary>
    /// <param name="attacker"></param>
    public void LeaveFightWithCombat(Combat attacker)
    {
      if (!enemies.Remove(attacker))
        return;

      this.Entity.Log("LeaveFightWith {0}", attacker);

      // The destroy handler is unregistered only while the attacker is still valid.
      if (attacker.IsValid())
        attacker.Entity.OnBeforeDestroyed.Unregister(LeaveFightWith);
    }

    public void LeaveFightWithEveryone()
    {
      bool hadEnemies = HasEnemies;
      // terminate all relations
      foreach (Combat attacker in enemies)
      {
        // Invalid enemies are skipped for unregistering but still cleared below.
        if (!attacker.IsValid())
          continue;

        this.Entity.Log("LeaveFightWithEveryone {0}", attacker);
        attacker.Entity.OnBeforeDestroyed.Unregister(LeaveFightWith);
      }

      enemies.Clear();

      if (hadEnemies != HasEnemies) // change from enemy to no enemies
        OnLastEnemyGone.Raise();
    }
    #endregion

    private void OnDied(Combat killer)
    {
      if (killer != null)
        this.Entity.Log("died by {0}", killer);
      else
        this.Entity.Log("died");

      // Beneficiaries are perk holders of another owner that either have this unit in their
      // enemies or stand within 3 of its position; the killer's perk is added regardless. The set
      // counts each perk once.
      HashSet<PerkLevelUpBasicCombat> beneficiaries = new HashSet<PerkLevelUpBasicCombat>();
      // location was misused as entity center. units have the entity center on the ground to sit on horses!
      Pos entityCenter = Entity.Location.Position;

      foreach (PerkLevelUpBasicCombat friendPerk in Seltalia.Server.World.CmpList<PerkLevelUpBasicCombat>())
        if (friendPerk.Entity.Owner != Entity.Owner && friendPerk.Entity.Combat != null)
          if (friendPerk.Entity.Combat.Enemies.Contains(this) || friendPerk.Entity.Location.Position.InRange(entityCenter, 3)) // friend fought us or is close by
            beneficiaries.Add(friendPerk); // only count a player once!

      PerkLevelUpBasicCombat killerPerk = !killer.IsValid() ? null : killer.Entity.Cmp<PerkLevelUpBasicCombat>();
      if (killerPerk != null)
        beneficiaries.Add(killerPerk);

      // WorthXp is split evenly: 90 XP over 3 beneficiaries gives 30 each. An empty set skips the
      // loop, so no division by zero happens.
      int beneficiariesCount = beneficiaries.Count();
      foreach (PerkLevelUpBasicCombat beneficiary in beneficiaries)
        beneficiary.ReceiveXP(WorthXp/beneficiariesCount);

      // Died is raised before the enemy set is cleared, so handlers still see the enemies.
      Died.Raise(this, killer);
      LeaveFightWithEveryone();
    } // -- OnDied

    #endregion

    #region Helpers

    public bool IsDead()
    {
      return !Alive;
    }

    public bool InCloseCombatWith(Combat target)
    {
      // A unit always counts as in close combat with itself.
      if (target == this) return true;
      return cctracker.AllAffected.Contains(target);
    }

    public IEnumerable<Combat> CloseCombatEnemies
    {
      get { return cctracker.AllAffected; }
    }

    public override string ToString()
    {
      return (Entity != null ? (Entity + ".Combat") : ("???" + ".Combat"));
    }

    /// <summary>
    /// Null entities, enemies, and any pair involving NeutralPlayer16 are not friends. Two neutral
    /// entities are therefore neither enemies nor friends.
    /// </summary>
    public static bool AreFriends(Entity e1, Entity e2)
    {
      if (e1 == null || e2 == null)
        return false;

      if (AreEnemies(e1, e2))
        return false;

      if (e1.Owner == OwnerEn.NeutralPlayer16 || e2.Owner == OwnerEn.NeutralPlayer16)
        return false;

      return true;
    }

    public static bool AreEnemies(Entity e1, Entity e2)
    {
      if (e1 == null || e2 == null)
        return false;

      // owner1 is e1's effective owner. When e1 is charmed by another owner, e2's charmed owner is
      // compared too; otherwise e2's real owner.
      OwnerEn owner1 = e1.Combat == null ? e1.Owner : e1.Combat.CharmedOwner;
      OwnerEn owner2 = owner1 == e1.Owner ? e2.Owner : (e2.Combat == null ? e2.Owner : e2.Combat.CharmedOwner);

      if (owner1 == owner2)
        return false;

      // A charmed e1 is never an enemy of its charmer's units, because owner1 matches e2's real
      // owner.
      if (owner1 == e2.Owner)
        return false;

      if (owner1 == OwnerEn.NeutralPlayer16 || owner2 == OwnerEn.NeutralPlayer16)
        return false;

      // same alliance
      AllianceEn alliance = PlayerStats.GetAlliance(owner1);
      // Owners in the same alliance are not enemies. For a charmed e2, the alliance of its real
      // owner is checked as well.
      if (alliance != AllianceEn.None)
      {
        AllianceEn alliance2 = PlayerStats.GetAlliance(owner2);
        if (alliance == alliance2)
          return false;

        if (owner2 != e2.Owner)
        {
          AllianceEn alliance3 = PlayerStats.GetAlliance(e2.Owner);
          if (alliance == alliance3)
            return false;
        }
      }

      return true;
    }
    
    public static bool IsAlive(Entity e)
    {
      if (!e.IsValid())
        return false;

      Combat combat = e.Combat;
      // Entities without Combat, such as obstacles, count as alive.
      if (combat == null)
        return true; // obstacles are alive

      return combat.Alive;
    }

    #endregion

    #region GM & Plugin Commands

    //Invulnerable
    [RPCTarget]
    public void CheatMakeInvulnerable()
    {
      // Increments without a key and multiplies DamageFactor by 100 on each call, so repeated
      // calls compound.
      Invulnerable.Increment();
      
      if (this.Entity.Attack != null)
        this.Entity.Attack.DamageFactor = this.Entity.Attack.DamageFactor * 100f;
    }

    #endregion
  }
}
