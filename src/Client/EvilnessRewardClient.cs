/*
 * Reward whose evilness point amount is filled in by network synchronization.
 */
namespace Seltalia.Client
{
  public class EvilnessRewardClient : RewardClient
  {
    [SynchFrom(3618)]
    public float EvilnessPoints { get; private set; }
  }
}
