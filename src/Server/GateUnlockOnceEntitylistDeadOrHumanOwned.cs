namespace Seltalia.Server {
  using System.Collections.Generic;
  using System.Linq;

  using Seltalia.Shared;

  /// <summary>
  /// Once all entities in the list are either dead, destroyed, or owned by a human player, the gate is unlocked
  /// </summary>
  [Description("Once all entities in the list are either dead, destroyed, or owned by a human player, the gate is unlocked")]
  [EvilRequireComponent(typeof(Gate))]
  public class GateUnlockOnceEntitylistDeadOrHumanOwned : IComponent, IComponentCreationCallback, IValidatableObject {

    [Persist]
    [Constant]
    List<Entity> entities;

    [Constant]
    [Persist]
    Seltalia.Shared.LockedEn targetLockStatus = Seltalia.Shared.LockedEn.Unlocked;

    public Entity Entity { get; private set; }

    /// <summary>
    /// Called when an Entity gets created using Create
    /// </summary>
    /// <param name="isNewCreated">True if the entity is new and not loaded from savegame. Init method of components are only called for new entities</param>
    public void OnEndCreate(bool isNewCreated)
    {
      if (isNewCreated)
        this.RegisterEvents(true);
    }


    void OnAnyEntityChanged()
    {
      // A null entry counts as not alive here, so null or destroyed entries never hold the gate
      // closed; one living entry not owned by a human does.
      if (this.entities.Any(e => Combat.IsAlive(e) && !e.Owner.IsHuman()))
        return;

      this.Entity.Cmp<Gate>().Locked = this.targetLockStatus;
      // Handlers are removed after the first success, so later owner changes cannot reapply the
      // target state.
      this.RegisterEvents(false);
    }

    public void RegisterEvents(bool register)
    {
      foreach (Entity e in this.entities)
      {
        // Null list entries are skipped so a partly filled list still registers the remaining
        // entities.
        if (e == null)
          continue;

        if (register)
        {
          e.OnOwnerChanged.Register0(this.OnAnyEntityChanged);
          e.OnBeforeDestroyed.Register0(this.OnAnyEntityChanged);
          if (e.Combat != null)
            e.Combat.Died.Register0(this.OnAnyEntityChanged);
        }
        else
        {
          e.OnOwnerChanged.Unregister(this.OnAnyEntityChanged);
          e.OnBeforeDestroyed.Unregister(this.OnAnyEntityChanged);
          // Died is only unregistered while the entity is still valid, because this runs inside
          // OnBeforeDestroyed for the last entity and its Combat may already be gone.
          if (e.IsValid() && e.Combat != null)
            e.Combat.Died.Unregister(this.OnAnyEntityChanged);
        }
      }
    }


  }
}
