/*
 * Multiplies each hit by improvementFactor once the caster's owner has researched the configured
 * item; the default of 2 doubles it. Otherwise damage is unchanged. Loca adds an improved-research
 * entry named after that item.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillDamageImproveByResearch : SkillDamage, ISkillHasLoca
	{
		[Persist, EvilRequireComponent(typeof(ResearchItem))]
		private EntityTemplate researchForImprovement;

		[Persist]
		private float improvementFactor = 2.0f;


		#region Loca
		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			EntityTemplate tmpl = ComponentUtilsServer.GetDefaultValue<EntityTemplate>(c, "ResearchForImprovement");
			if (tmpl != null)
			{
				yield return SkillLocaEffect.GetImprovedResearch(tmpl.Name);
			}
		}
		#endregion


		protected override void Deal(Entity target, Damage dam)
		{
			// Checked per hit, so research finished mid-skill affects later hits only.
			if (RingMenuManager.IsResearched(this.Skill.Master.Owner, this.researchForImprovement))
			{
				this.Log("Improve damage by {1} because {0} is researched", this.researchForImprovement, this.improvementFactor);
				base.Deal(target, dam * this.improvementFactor);
			}
			else
			{
				base.Deal(target, dam);
			}
		}
	}
}
