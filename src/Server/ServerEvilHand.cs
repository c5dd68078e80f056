/*
 * Server-side component for a player's evil hand that receives client RPCs. Position and height
 * are stored and marked dirty for synchronisation. Pickup, drop and fire requests are passed to
 * the targeted EvilHandPickup or to REvilHand, but only after checking that the sending player
 * owns this hand's entity.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class ServerEvilHand : IComponent, IValidatableObject
  {
    [NonSerialized, Synch]
    public Pos Position;

    [NonSerialized, Synch]
    public float Height;

    public Entity Entity { get; private set; }
    /// <summary>
    /// Each access builds a new registrar for the named event, with a null first argument; the same
    /// applies to OnDrop.
    /// </summary>
    public static EventRegistrar<Action<Shared.OwnerEn, Entity>, OwnerEn, Entity> OnPickup { get { return new EventRegistrar<Action<Shared.OwnerEn, Entity>, OwnerEn, Entity>(null, "OnPickup"); } }
    public static EventRegistrar<Action<Shared.OwnerEn, Entity>, OwnerEn, Entity> OnDrop { get { return new EventRegistrar<Action<Shared.OwnerEn, Entity>, OwnerEn, Entity>(null, "OnDrop"); } }

    [RPCTarget]
    private void SetPosition(Pos position, float height)
    {
      this.Position = position;
      this.Height = height;
      // Both fields are marked dirty after assignment so the new values are synchronised.
      Dirty_ServerEvilHand.Position(this, this.Position);
      Dirty_ServerEvilHand.Height(this, this.Height);
    }

    [RPCTarget]
    private void TryPickup(Shared.Player sendingPlayer, EvilHandPickup unit)
    {
      // Requests from players other than the entity's owner are ignored without any reply, and so
      // is a null unit.
      if (sendingPlayer.Owner != Entity.Owner)
        return;

      if (unit == null)
        return;
      unit.TryPickup(this);
    }

    [RPCTarget]
    private void TryDrop(Shared.Player sendingPlayer, EvilHandPickup unit, Pos place)
    {
      if (sendingPlayer.Owner != Entity.Owner)
        return;

      if (unit == null)
        return;
      unit.TryDrop(this, place, true);
    }

    /// <summary>
    /// The client's hand has dropped the unit into the dismiss hole; every client is told. The
    /// dismissal itself is EvilHandCarriedBrain's when the putdown finishes.
    /// </summary>
    [RPCTarget]
    private void FireUnit(Shared.Player sendingPlayer, EvilHandPickup unit)
    {
      if (sendingPlayer.Owner != Entity.Owner)
        return;

      if (unit == null)
        return;
      REvilHand.FireUnit(unit);
    }
  }
}
