namespace Seltalia.Shared
{
    /// <summary>
    /// An activity the brain may start with; among those on the entity the one with the highest
    /// ActivityPriority is chosen (Brain.FindHighestPrioritizedActivity).
    /// </summary>
    public interface IBrainStartActivity : IActivityPriorized
    {
    }
}
