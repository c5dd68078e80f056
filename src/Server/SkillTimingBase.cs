/*
 * Declares the abstract, Once-marked base of the timing components, with no members.
 */
using Seltalia.Shared;
namespace Seltalia.Server
{
	[Once]
	public abstract class SkillTimingBase : SkillComponent {}
}
