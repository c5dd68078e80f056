/*
 * Default mission brain, adding nothing to the fight-aware base.
 */
namespace Seltalia.Server {
	using Seltalia.Shared;

	public class HeroMissionBrainDoNothing : HeroMissionActivityBase {
	}
}
