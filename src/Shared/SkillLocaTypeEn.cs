/*
 * Kinds of skill text notes: research needed, cooldown, costs, research improvements.
 */
namespace Seltalia.Shared
{
	public enum SkillLocaTypeEn
	{
		Nothing,
		NeedsResearch,
		Cooldown,
		ManaCost,
		EnergyCost,
		ImprovedByResearch
	}
}
