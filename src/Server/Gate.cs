namespace Seltalia.Server {
  using Seltalia.Shared;

  [EvilRequireComponent(typeof(PhxStimulus))]
  [EvilRequireComponent(typeof(Location))]
  public class Gate : IComponent, IComponentCreationCallback, IValidatableObject {
    [Persist]
    [Synch]
    [Description("If locked, units can not pass through this gate. LockedForPlayer means, that AI player can pass but human player not.")]
    Seltalia.Shared.LockedEn locked;

    [Synch]
    [Persist]
    [Constant]
    [Description("Always visualize the door in state 'open' while it is not locked.")]
    bool alwaysVisualizeOpenWhenUnlocked = false;

    public Entity Entity { get; private set; }

    /// <summary>
    /// Controls if the gate is locked or not.
    /// </summary>
    /// <value>The locked.</value>
    public Seltalia.Shared.LockedEn Locked
    {

      get
      {
        return this.locked;
      }
      set
      {
        // Skipping equal values avoids a redundant synch write and keeps the cost field from being
        // pushed again for no change.
        if (this.locked == value)
          return;
        ServerUtils.Set(this, 13709, ref this.locked, value);
        this.OnLockedChanged();
      }
    }


    /// <summary>
    /// Mirrors the lock state into the entity's cost field so pathing matches the gate; entities
    /// without an ICostFieldLockedChangeable component are left alone.
    /// </summary>
    private void OnLockedChanged()
    {
      ICostFieldLockedChangeable cost = this.Entity.Cmp<ICostFieldLockedChangeable>();
      if (cost != null)
        cost.SetLockedState(locked);
    }


    /// <summary>
    /// Called when an Entity gets created using Create
    /// </summary>
    /// <param name="isNewCreated">True if the entity is new and not loaded from savegame. Init method of components are only called for new entities</param>
    public void OnEndCreate(bool isNewCreated)
    {
      // Only new entities push the state here; loaded ones skip it, since their lock state comes
      // back through persistence.
      if (isNewCreated)
        this.OnLockedChanged();
    }

  }

}
