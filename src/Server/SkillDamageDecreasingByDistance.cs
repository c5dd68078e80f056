/*
 * Scales each hit by a formula of the target's distance d from the skill position. With the
 * default (1 - d^2) / 2, d = 0 gives half damage and d = 1 gives none.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;

	[EvilRequireComponent(typeof(SkillTargetSensor))]
	public class SkillDamageDecreasingByDistance : SkillDamage
	{
		[Persist]
		private Formula damageFactorByDistance = new Formula("(1 - d^2) / 2");


		protected override void Deal(Entity target, Damage dam)
		{
			// A zero position counts as no position, so damage is left unscaled.
			if (this.Skill.Data.Position == Pos.Zero)
			{
				base.Deal(target, dam);
				return;
			}

			float dist = this.Skill.Data.Position.Distance(target.Location.Position);
			float factor = this.damageFactorByDistance.Evaluate(null, dist);
			base.Deal(target, dam * factor);
		}
	}
}
