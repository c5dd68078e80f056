/*
 * Charges health as true damage to the master at casting start. The cost adds a fixed amount to
 * percentages of maximum and current health, and CouldPerform can refuse the cast when the cost
 * would reach the current health.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillCostHealth : SkillComponent, ISkillCouldPerform
	{
		[Persist]
		private float absoluteHealth;

		[Persist]
		private float percentageMaxHealth;

		[Persist]
		private float percentageCurrentHealth;

		[Persist]
		private bool cannotCastWhenTooLow = true;

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			// The comparison is >=, so a cost exactly equal to current health is refused.
			if(cannotCastWhenTooLow && EffectiveHealthCost >= Skill.Master.Combat.Health)
				return Loca.casterror_not_enough_health;

			return LocaContext.Null;
		} // func

		public float EffectiveHealthCost
		{
			get
			{
				float health = absoluteHealth;
				// Combat is only read when a percentage is set; otherwise the absolute cost is
				// returned without touching the master's Combat.
				var combat = percentageMaxHealth == 0 && percentageCurrentHealth == 0 ? null : Skill.Master.Combat;
				if(percentageMaxHealth != 0)
					health += percentageMaxHealth/100.0f*combat.MaxHealth;
				if (percentageCurrentHealth != 0)
					health += percentageCurrentHealth / 100.0f * combat.Health;

				return health;
			}
		} // prop

		public override void OnStartCasting()
		{
			Combat c = Skill.Master.Combat;
			Combat.DamageData data = new Combat.DamageData();
			data.TrueDamage = EffectiveHealthCost;
			c.ReceiveDamage(data);
		} // func
	} // class
} // ns
