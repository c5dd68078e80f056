/*
 * With several units selected, whether all cast the skill or one.
 */
namespace Seltalia.Shared
{
	public enum SkillMultiSelectionCastModeEn
	{
		All,
		One
	}
}
