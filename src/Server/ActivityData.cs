/*
 * Stores an activity's typed parameter in its BrainData, defaulting it on push when nothing was
 * supplied.
 */
namespace Seltalia.Server
{
  using System;
  using Seltalia.Shared;

  public abstract class ActivityData<T> : Activity, IDisposable, IActivity, IActivityData<T>
  {
    [Persist, Hidden]
    public T Data
    {
      // The cast throws if Parameter holds a value of another type.
      get { return (T)BrainData.Parameter; }
      set{ BrainData.Parameter = value; }
    }

    public override void OnPush()
    {
      if (BrainData.Parameter == null)
        BrainData.Parameter = default(T);
    }
  }
}
