/*
 * Activity that reports an integer priority through ActivityPriority.
 */
namespace Seltalia.Shared{
public interface IActivityPriorized
{
    int ActivityPriority { get; }
}
}
