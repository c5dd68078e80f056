/// <summary>
/// A weak reference that hands its target back typed (the callback lists of UpdateAlwaysCaller).
/// </summary>
public class WeakReference<T> : System.WeakReference where T : class
{
    public WeakReference(T target) : base(target)
    {
    }

    /// <summary>The target, or null once it was collected.</summary>
    public T TypedTarget
    {
        get { return Target as T; }
    }
}
