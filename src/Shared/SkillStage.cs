namespace Seltalia.Shared
{
/// <summary>
/// Stage of a skill while it runs; Unstarted means it has not begun.
/// </summary>
public enum SkillStage
{
	Unstarted,
	/**
	 * Indicates the caster is preparing to cast the spell
	 */
	Preparing,
	/**
	 * Indicates the caster is casting the spell, but it hasn't the desired effect yet
	 */
	Casting,
	/**
	 * Indicates the caster is casting the spell, and the effect is shown
	 */
	Effect
}
}
