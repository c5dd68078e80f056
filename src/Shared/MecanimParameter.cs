/*
 * Animator parameters with explicit numbers; the TRIGGER_START, BOOLEAN_START, FLOAT_START and
 * INT_START members split the list into trigger, boolean, float and int sections.
 */
namespace Seltalia.Shared
{
    public enum MecanimParameter
    {
		TRIGGER_START       = 0,
		invalid             = 1,
		attack              = 2,
		idle_animation      = 3,
		on_dead             = 4,
		on_ragdoll          = 5,
		on_stunned          = 6,
		reset               = 7,
	 
		BOOLEAN_START       = 8,
		beatup_worker       = 9,
		carrying            = 10,
		dig                 = 11,
		fleeing             = 12,
		fortify             = 13,
		heal_hospital       = 14,
		dead                = 15,
		ragdoll             = 16,
		stunned             = 17,
		supine              = 18,
		staff_room          = 19,
		walk                = 20,
		weapon_drawn        = 21,
		work                = 22,
		praise              = 23,
		/// <summary>
		/// Values are explicit, so inserting a member before here means renumbering every member
		/// that follows.
		/// </summary>
		FLOAT_START         = 24,
		random              = 25,
		walk_speed          = 26,
		INT_START           = 27,
		carriedstate        = 28
    }
}
