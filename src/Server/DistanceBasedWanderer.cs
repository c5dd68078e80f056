/*
 * Makes an entity wander at random within a radius of a home point, which is set to its own
 * position on push if left at zero. Every 0.8 seconds a thought checks whether it has strayed too
 * far and, unless aggroed, leaves all fights and walks back. Once aggroed, either directly or
 * through the delayed check in CheckForAggro, it heads for the attack spot of that owner's dungeon
 * heart instead of wandering.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class DistanceBasedWanderer : Activity, IActivatableThroughDirectlyAggroed, IActivityPerform, IComponent
  {
    [Persist]
    [Description("Leave at 0,0 for 'use spawn location'")]
    Pos home = Pos.Zero;
    [Persist]
    [EditorRadius("1,1,0", Label = "Wanderer Distance", CenterProperty = "Home")]
    public float distance = 10.0f;

    [Persist, Hidden] Pos aggroesToHeartPosition;
    [Persist] OwnerEn attackPlayerWhenDamaged;
    [Persist, Hidden] bool isAggroed;

    public override void OnEndCreate(bool isNewCreated)
    {
      base.OnEndCreate(isNewCreated);

      // Only newly created entities that have combat and a set owner register the handler, so a
      // loaded entity does not register it a second time.
      if (isNewCreated && Entity.Combat != null && attackPlayerWhenDamaged != OwnerEn.None)
      {
        Entity.CmpOrAdd<EvilInterestGenerator>().DecideEvilInterestFor.Register1(OnSomeoneDroppedNearby);
      }
    }

    void OnSomeoneDroppedNearby(Entity entity)
    {
      // Waits five seconds and carries the entity in the cookie; CheckForAggro rechecks that it is
      // still valid and still has combat.
      var timedEvent = AI.Updater.AddTimedEvent(CheckForAggro, 5);
      timedEvent.Cookie = entity;
    }

    void CheckForAggro(float timeLeft, Updater.TimedEvent timedEvent)
    {
      if (isAggroed)
        return;

      var dropper = timedEvent.Cookie as Entity;
      if (!dropper.IsValid() || dropper.Combat == null)
        return;

      if (Entity.Fight.IsEnemy(dropper.Combat))
        ActivatableThroughDirectlyAggroedHelper.OnAggroed(this);
    }

    public void OnAggroed()
    {
      var heart = DungeonHeart.GetInstance(attackPlayerWhenDamaged);
      var attackSpot = heart != null ? heart.AttackSpot : Pos.Zero;
      // Pos.Zero stands for "no spot": there is no heart, or it gives no attack spot.
      if (attackSpot != Pos.Zero && Entity.IsReachable(attackSpot))
        aggroesToHeartPosition = attackSpot;

      isAggroed = true;
    }

    public override void OnPush()
    {
      Assert(distance > 0, "DistanceBasedWanderer {0} needs a Distance > 0.", this);

      // distance 0 will break it
      if (distance == 0)
        distance = 1;

      base.OnPush();

      if (Entity.Combat != null)
      {
        Entity.Fight.InstallFightTransition(this);
      }

      if (home == Pos.Zero)
        home = Entity.Location.Position;

      Thought.Every(0.8f).When(TooFarFromPointAndNotAggroed).Do(ReturnToPoint);
    }

    bool TooFarFromPointAndNotAggroed()
    {
      // With distance 10 the range is max(15, 20) = 20; with distance 5 it is 15, so small radii
      // still get some slack.
      float range = Math.Max(15, distance * 2);
      if (Entity.Combat != null)
      {
        // also use extended aggro range
        range = Math.Max(range, Combat.ExtendedAggroRange);
      }

      return !isAggroed && !Entity.Location.Position.InRange(home, range);
    }

    BrainInstruction ReturnToPoint()
    {
      if(Entity.Combat != null)
      {
        // Fights stay disabled while returning; the next Perform call enables them again.
        Entity.Fight.AllowToStartFight = false;
      }

      // always leave any fight
      if (Combat != null)
        Combat.LeaveFightWithEveryone();
      return TryMove(RandomHomePoint());
    }

    public BrainInstruction Perform()
    {
      if(Entity.Combat != null)
      { 
        Entity.Fight.AllowToStartFight = true;
      }

      if (isAggroed)
        return TryMove(aggroesToHeartPosition);

      // Moves when outside the radius, or otherwise on roughly one call in three; in all other
      // cases it idles for two seconds.
      if (!Entity.Location.Position.InRange(home, distance) || RandomUtil.Next(3) == 0)
        return TryMove(RandomHomePoint());

      return Wait(2.0f);
    }

    Pos RandomHomePoint()
    {
      // Scaling by 0.9 keeps targets inside the wander radius: with distance 10, points lie within
      // 9 of home.
      return home + Utils.RandomPointInsideCircle(distance * 0.9f);
    }

    public override void OnPop()
    {
      base.OnPop();

      if(Entity.Combat != null)
      {
        Entity.Fight.UninstallFightTransition();
      }
    }

    BrainInstruction TryMove(Pos where)
    {
      // Unreachable targets become a two-second wait, and reachable ones count as arrived within
      // 0.2 without aborting on failure.
      if(Entity.IsReachable(where))
        return MoveIfPossible(where, 0.2f);

      return Wait(2);
    }

    public int ActivityPriority
    { 
      // Fixed priority value reported through IActivityPerform.
      get { return 100; }
    }
  }

}
