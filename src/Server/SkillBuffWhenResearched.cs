/*
 * A SkillBuff that creates buffs only once the caster's owner has researched the configured item.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillBuffWhenResearched : SkillBuff, ISkillHasLoca
	{
		[Persist, NeedsInterfaceOrBase(typeof(ResearchItem))]
		private EntityTemplate researchItem;


		#region Loca
		/// <summary>
		/// Yields one improved-research entry named after the default ResearchItem template, or
		/// nothing when none is set.
		/// </summary>
		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			EntityTemplate tmpl = ComponentUtilsServer.GetDefaultValue<EntityTemplate>(c, "ResearchItem");
			if (tmpl != null)
			{
				yield return SkillLocaEffect.GetImprovedResearch(tmpl.Name);
			}
		}
		#endregion


		public override void OnEntityAffected(Entity target)
		{
			if (this.IsApplicable())
			{
				base.OnEntityAffected(target);
			}
		}

		public override bool IsApplicable()
		{
			// Checked per affected entity, so research finished while the skill runs applies to
			// entities affected afterwards.
			return RingMenuManager.IsResearched(this.Skill.Master.Owner, this.researchItem);
		}
	}
}
