/*
 * Base class for brain-driven behaviours attached to an entity. Subclasses return BrainInstruction
 * values built by the helpers here: stop, abort, wait a frame, wait some seconds, wait on another
 * activity or wait on an event. Per-activity state lives in a persisted ActivityBrainData that
 * OnEndCreate creates for new instances, or for loaded ones that have none. BrainData, Running and
 * the Data of subclasses are therefore only usable after that call. The movement helpers all wait
 * on the brain entity's Mover or Follower component, each with its own MovementData.
 */
namespace Seltalia.Server
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using Shared;

  public abstract class Activity : Logging, IDisposable, IComponent, IComponentCreationCallback, IActivity
  {
    public Entity Entity { get; private set; }

    public virtual IBrain Brain { get { return Entity.Brain; } }

    public ActivityBrainData BrainData
    {
      get { return brainData; }
    }

    [Persist, HiddenCompletely]
    ActivityBrainData brainData;

		public Brain CurrentBrain
		{
			// The cast throws InvalidCastException if an override of Brain returns an IBrain that
			// is not a Brain.
			get { return (Brain)Brain; }
		}

    public bool Running { get { return BrainData.Running; } }
    /// <summary>
    /// Unlike Running, which reads stored data, this asks the brain each time.
    /// </summary>
    public bool Performing { get { return Brain.IsPerforming(this); } }

    public virtual void Dispose(){}

    public virtual void OnPush(){}
    public virtual void OnPop(){}
        
    [HiddenCompletely]
    public Thought Thought
    {
      // Every read asks the current brain for a thought about this activity, so a chain like
      // Thought.Every(...).When(...).Do(...) configures the one returned by that read.
      get { return ((IBrain)CurrentBrain).CreateThought(this); }
    }

    ///------------------------------------------
    ///               Instructions
    ///------------------------------------------

    public BrainInstruction Stop()
    { 
      return BrainInstruction.Stop(this);
    }

    public BrainInstruction Abort()
    {
      return BrainInstruction.Abort(this);
    }

    public BrainInstruction Abort(string reason)
    {
      // Log is DEBUG-only, so the reason is recorded only in debug builds, while the abort
      // instruction is returned in all builds.
      Log(reason);
      return BrainInstruction.Abort(this);
    }

    public BrainInstruction BrainDead()
    {
      // Unlike Stop and Abort, this instruction is not tied to this activity.
      return BrainInstruction.BrainDead();
    }

    public BrainInstruction Wait()
    {
      return BrainInstruction.NextFrame();
    }

    public BrainInstruction Wait<T>(IActivityData<T> activity, T param, BrainAbortAction onAbort = BrainAbortAction.Abort)
    {
      Assert(activity != null, "Cannot wait for null. Use Wait() to wait for next frame.");

      // Assert is DEBUG-only, so in release builds a null activity is passed on to
      // BrainInstruction.Start.
      return BrainInstruction.Start(activity, param, onAbort);
    }

    public BrainInstruction Wait(Activity activity, BrainAbortAction onAbort = BrainAbortAction.Abort)
    {
      Assert(activity != null, "Cannot wait for null. Use Wait() to wait for next frame.");

      // A plain Activity carries no typed parameter, so null is passed as its data.
      return BrainInstruction.Start(activity, null, onAbort);
    }

    public BrainInstruction Wait(float time)
    {
      Assert(time >= 0, "Cannot wait for negative time {0}", time);

      return BrainInstruction.Wait(time);
    }

    /// <summary>
    /// The thought is registered before BrainDead is returned, so the event hook already exists
    /// when the brain receives the instruction.
    /// </summary>
    public BrainInstruction WaitEvent(EventRegistrar ev)
    {
      Thought.WhenEvent(ev).DoBrainWash(); // always wash brain when event happens
      return BrainDead();
    }

    /// <summary>
    /// Same as above, for events with one to three parameters.
    /// </summary>
    public BrainInstruction WaitEvent<T,P1>(EventRegistrar<T,P1> ev)
    {
      Thought.WhenEvent(ev).DoBrainWash(); // always wash brain when event happens
      return BrainDead();
    }

    public BrainInstruction WaitEvent<T, P1, P2>(EventRegistrar<T, P1, P2> ev)
    {
      Thought.WhenEvent(ev).DoBrainWash(); // always wash brain when event happens
      return BrainDead();
    }

    public BrainInstruction WaitEvent<T, P1, P2, P3>(EventRegistrar<T, P1, P2, P3> ev)
    {
      Thought.WhenEvent(ev).DoBrainWash(); // always wash brain when event happens
      return BrainDead();
    }

    ///------------------------------------------

    public T FindNearest<T>(IEnumerable<T> list) where T : IComponent
    {
      return BrainUtils.FindNearest(CurrentBrain.Entity.Owner, BrainUtils.ComponentToPos_Location, list, Entity.Location.Position);
    }

    public T FindNearestRoom<T>(IEnumerable<T> list) where T : IComponent
    {
      // Differs from FindNearest only in mapping each component to a position through its area
      // rather than its location.
      return BrainUtils.FindNearest(CurrentBrain.Entity.Owner, BrainUtils.ComponentToPos_Area, list, Entity.Location.Position);
    }

    ///------------------------------------------
    ///             Assert and Warnings
    ///------------------------------------------

    [Conditional("DEBUG")]
    public void Assert(bool condition, string message, params object[] args)
    { 
      // Because of Conditional("DEBUG"), calls and their argument expressions are removed entirely
      // from release builds.
      LoggingBase<IComponent>.Assert(this, condition, message, args);
    }

    [Conditional("DEBUG")]
    public void Assert(bool condition)
    { 
      LoggingBase<IComponent>.Assert(this, condition, "General assertion failed in Activity '{0}'", this.GetType().Name);
    }

    /// <summary>
    /// Sets a synched field and queues it for the clients when it changed.
    /// </summary>
    protected bool Set<T>(ref T field, T value)
    {
      return ServerUtils.Set(this, ref field, value);
    }

    public void Warn(string message, params object[] args)
    {
      LoggingBase<IComponent>.Warn(this, message, args);
    }

    public void Fail(string message, params object[] args)
    {
      LoggingBase<IComponent>.Fail(this, message, args);
    }

    public void Error(string message, params object[] args)
    {
      LoggingBase<IComponent>.Error(this, message, args);
    }

    [Conditional("DEBUG")]
    public void Log(string text, params object[] param)
    { 
      // Goes through the entity's log, so messages appear under the entity, and only in DEBUG
      // builds.
      Entity.Log(text, param);
    }

    ///------------------------------------------

    public BrainInstruction Move(Pos target)
    {
      // HasTargetRotation is left at its default, so the Identity heading only fills the PosHead
      // and the move targets position alone.
      return Wait(Mover, new Mover.MovementData{ Target = new PosHead(target, Heading.Identity) });
    }

    public BrainInstruction MoveTurn(PosHead target, BrainAbortAction abortAction = BrainAbortAction.Abort)
    {
      return Wait(Mover, new Mover.MovementData{ Target = target, HasTargetRotation = true }, abortAction);
    }

    public BrainInstruction MoveTurn(Location target)
    {
      // Uses the location's position and heading together as the target.
      return Wait(Mover, new Mover.MovementData{ Target = target.location, HasTargetRotation = true });
    }

    public BrainInstruction Move(Pos target, float distance)
    {
      return Wait(Mover, new Mover.MovementData{ Target = new PosHead(target, Heading.Identity), Distance = distance });
    }

    public BrainInstruction Follow(Location target, float distance)
    {
      return Wait(Follower, new Follower.MovementData(target, distance));
    }

    public BrainInstruction MoveIfPossible(Pos target, float distance = 0)
    {
      // Same as Move with a distance, except it passes BrainAbortAction.Continue instead of the
      // default Abort.
      return Wait(Mover, new Mover.MovementData{ Target = new PosHead(target, Heading.Identity), Distance = distance }, BrainAbortAction.Continue);
    }

    public Mover Mover
    {
      get
      {
        // Looked up on the brain's entity at each access rather than cached.
        return CurrentBrain.Entity.Cmp<Mover>();
      }
    }

    public Follower Follower
    {
      get
      {
        return CurrentBrain.Entity.Cmp<Follower>();
      }
    }

    public Combat Combat
    {
      get
      {
        return CurrentBrain.Entity.Combat;
      }
    }

    public OwnerEn Owner
    {
      get { return CurrentBrain.Entity.Owner; }
    }

    public FightActivity Fight
    {
      get 
      { 
        // Adds a FightActivity to the entity on first access, so merely reading this property can
        // change the entity.
        return CurrentBrain.Entity.CmpOrAdd<FightActivity>(); 
      }
    }

    public virtual void OnEndCreate(bool isNewCreated)
    {
      // A new instance always gets fresh data; a loaded one keeps its persisted data unless it is
      // null. EvalPerformType then runs in both cases.
      if (isNewCreated || brainData == null)
        brainData = new ActivityBrainData();

      BrainData.EvalPerformType(this);
    }

    public override string ToString()
    {
      // Gives the concrete type name, for example "DistanceBasedWanderer", in logs and format
      // strings.
      return GetType().Name;
    }
  }
}
