/*
 * Outcome choices for a brain: continue, stop, or abort.
 */
namespace Seltalia.Shared {
    public enum BrainAbortAction
    {
        Continue,
        Stop,
        Abort
    }
}
