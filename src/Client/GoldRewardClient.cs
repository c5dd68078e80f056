/*
 * Reward whose gold amount is filled in by network synchronization.
 */
namespace Seltalia.Client
{
  public class GoldRewardClient : RewardClient
  {
    [SynchFrom(30839)]
    public float GoldAmount { get; private set; }
  }
}
