/*
 * Priority-ranked start activity that can report itself unusable as a start activity.
 */
namespace Seltalia.Shared
{
    public interface IBrainStartActivityDeactivatable : IActivityPriorized, IBrainStartActivity
    {
        bool CanBeUsedAsStartActivity { get; }
    }
}
