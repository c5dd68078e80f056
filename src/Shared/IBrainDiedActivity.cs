namespace Seltalia.Shared
{
    /// <summary>
    /// An activity run when the unit died; the one with the highest ActivityPriority is chosen.
    /// </summary>
    public interface IBrainDiedActivity : IActivityPriorized
    {
    }
}
