namespace Seltalia.Server{
using Seltalia.Shared;
/// <summary>
/// Worst-case damage estimate for a skill, used when comparing skills rather than when applying
/// hits.
/// </summary>
public interface ISkillTotalDamageProvider
{
    /// <summary>
    /// Gib die schlimmsten Schäden, die potenziell verursacht werden können
    /// </summary>
    Damage ApproximatelyTotalDamage { get; }
}

}
