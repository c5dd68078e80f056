/*
 * Activity for a unit clicked with the evil hand. A click outside the slap window deals non-lethal
 * damage and opens a slapTime window. A click inside the window marks a double slap, then resets
 * and rechecks the unit's brain. When pushed, the activity knocks the unit away from the hand;
 * PerformAll deals a slap that may kill and waits slapTime, and OnPop clears the double-slap flag.
 */
namespace Seltalia.Server {
  using System;
  using System.Collections.Generic;

  using Seltalia.Shared;
  using UnityEngine;

  [AutoAddComponent(typeof(EvilHandInteractable))]
  public class GettingSlapped : Activity, IActivityPerformAll {

    const float slapTime = 2f;
    [SynchAttribute]
    [Hidden]
    [Persist]
    float slappedUntil;
    private float SlappedUntil
    {
      get { return this.slappedUntil; }
      set { ServerUtils.Set(this, 2, ref this.slappedUntil, value); }
    }

    [Persist]
    [Hidden]
    bool slappedTwice;

    [Persist]
    [EvilRequireComponent(typeof(Buff))]
    private EntityTemplate slapBuffTemplate;

    [Persist]
    [Hidden]
    private Buff slapBuff;

    [Persist]
    float damagePercentPerSlap = 5f;

    [Synch]
    [Persist]
    private RefCountedBool preventSlapping = new RefCountedBool();
    public RefCountedBool PreventSlapping
    {
      get { return this.preventSlapping.With(this, "PreventSlapping", 0); }
    }

    public static EventRegistrar<EventManager.SenderOnly<Entity>, Entity> OnGettingSlapped { get { return new EventRegistrar<EventManager.SenderOnly<Entity>, Entity>(null, "OnGettingSlapped"); } }
    public EventRegistrar OnSlap { get { return new EventRegistrar(this, "OnSlap"); } }


    /// <summary>
    /// The window is open while AI.Time is before slappedUntil, which each click sets to two
    /// seconds ahead.
    /// </summary>
    public bool IsSlapped { get { return AI.Time < this.slappedUntil; } }
    public bool IsSlappedTwice { get { return this.IsSlapped && this.slappedTwice; } }

    public override void OnEndCreate(bool isNewCreated)
    {
      base.OnEndCreate(isNewCreated);

      if (isNewCreated)
        this.Entity.Cmp<EvilHandInteractable>().OnClicked.Register(this.OnClicked);
    }


    void OnClicked()
    {
      if (this.PreventSlapping)
        return;

      if (!Combat.IsAlive(this.Entity))
        return;

      if (!this.IsSlapped)
      {
        this.slappedTwice = false;
        this.DoSlap(false);
        this.SlappedUntil = AI.Time + slapTime;
      }
      else
      {
        this.slappedTwice = true;
        this.Entity.Brain.ForceResetBrain();
        this.SlappedUntil = AI.Time + slapTime;
        this.Entity.Brain.CheckBrain();
      }
    }


    public override void OnPush()
    {
      base.OnPush();

      ServerNavAgent navAgent = Entity.Cmp<ServerNavAgent>();
      if (navAgent != null)
      {
        Pos handPos = Entity.GetManager<EvilHandManager>().EvilHand.Position;
        // The knock direction points from the hand to the unit.
        navAgent.Slap((Entity.Location.Position - handPos).ToHeading());
      }
    }
    public IEnumerable<BrainInstruction> PerformAll()
    {
      this.DoSlap(true);
      yield return this.Wait(slapTime);
    }

    public override void OnPop()
    {
      this.slappedTwice = false;
    }


    /// <summary>
    /// Damage is damagePercentPerSlap of MaxHealth; for example, 5% of 200 is 10. When
    /// mightKillUnit is false, damage is capped at Health - 1, so a unit at Health 6 takes only 5
    /// and keeps 1.
    /// </summary>
    void DoSlap(bool mightKillUnit)
    {
      if (!Entity.Combat.Alive)
        return;

      OnGettingSlapped.Raise(this.Entity);
      this.OnSlap.Raise();

      if (this.damagePercentPerSlap > 0)
      {
        float damage = this.Combat.MaxHealth * this.damagePercentPerSlap / 100f;

        if (!mightKillUnit)
          damage = Math.Min(this.Combat.Health - 1, damage);

        if (damage > 0)
          this.Combat.ReceiveDamage(new Combat.DamageData() { TrueDamage = damage });
      }

      // Any previous slap buff is destroyed first, so at most one exists per unit.
      if (this.slapBuff.IsValid())
        World.Destroy(this.slapBuff);

      if (this.slapBuffTemplate != null)
        this.slapBuff = Buff.Create(this.Entity, this.slapBuffTemplate);
    }


  }
}
