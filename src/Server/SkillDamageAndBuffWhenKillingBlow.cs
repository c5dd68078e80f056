/*
 * A SkillDamage that, when a hit takes a target from alive to dead, creates the configured buff
 * with the caster as source. It does this only if no research is required or the caster's owner
 * has researched it.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillDamageAndBuffWhenKillingBlow : SkillDamage, ISkillHasLoca
	{
		[Persist, EvilRequireComponent(typeof(Buff))]
		private EntityTemplate buff;

		[Persist, EvilRequireComponent(typeof(ResearchItem))]
		private EntityTemplate onlyBuffWhenResearched;


		#region Loca
		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			EntityTemplate tmpl = ComponentUtilsServer.GetDefaultValue<EntityTemplate>(c, "OnlyBuffWhenResearched");
			if (tmpl != null)
			{
				yield return SkillLocaEffect.GetImprovedResearch(tmpl.Name);
			}
		}
		#endregion


		protected override void Deal(Entity target, Damage dam)
		{
			// Sampled before dealing, so striking a target that is already dead does not count as
			// a kill.
			bool wasAlive = Combat.IsAlive(target);

			base.Deal(target, dam);

			if (wasAlive && !Combat.IsAlive(target))
			{
				// A null research template means the buff is always granted on a kill.
				if (this.onlyBuffWhenResearched == null || RingMenuManager.IsResearched(this.Skill.Master.Owner, this.onlyBuffWhenResearched))
				{
					Buff.Create(this.Skill.Master, this.buff);
				}
			}
		}
	}
}
