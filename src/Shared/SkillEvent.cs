namespace Seltalia.Shared{

/// <summary>
/// Events sent over a skill's lifetime; the custom entries are free for specific skills.
/// </summary>
public enum SkillEvent : int
{
	/**
	 * No event, can be used to introduce additional delay
	 */
	None,
	/**
	 * Get's triggered when the skill is preparing itself to cast
	 */
	Preparing,
	/**
	 * Get's triggered when the caster casts the skill
	 */
	Casting,
	/**
	 * Indicates the effect of the skill, damage/healing etc.
	 */
	Effect,
	
	/**
	 * Can be used for different purposes, e.g. to indicate the hit by a projectile
	 */
	Hit,
	/**
	 * When the skill is finished, removes anything that where created in the animation
	 */
	Ended,
	
	Custom1,
	Custom2,
	Custom3,
	Custom4
}

}
