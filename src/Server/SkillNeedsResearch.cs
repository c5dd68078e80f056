/*
 * Allows the skill only when the research item for Research in the owner's RingMenuManager is
 * done. GetLoca adds a needs-research tooltip entry built from the title on the research
 * template's LocaName.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillNeedsResearch : SkillComponent, ISkillCouldPerform, ISkillHasLoca
	{
		[EvilRequireComponent(typeof(ProducedResearchItem))]
		[Persist, Synch, Constant]
		public EntityTemplate Research;

		private static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
		{
			EntityTemplate research = c.GetDefaultValue<EntityTemplate>("Research");
			if (research != null)
			{
				var ln = research.Cmp<LocaName>();
				if (ln != null)
					yield return SkillLocaEffect.GetEntry(SkillLocaPrio.Other, Loca.buff_needs_research, ln.GetDefaultValue<Loca.EntryP<Loca.ResearchLevel>>("Title"), SkillLocaTypeEn.NeedsResearch);
			}
		} // func

		public LocaContext CouldPerform(Skill.SkillData data)
		{
			RingMenuManager ringMenu = ManagerComponent<RingMenuManager>.GetInstance(Entity.Owner, false);
			// If the owner has no manager, this is reported as research not available.
			if (ringMenu == null)
				return Loca.research_not_available;

			var item = ringMenu.GetItem(Research);
			// An item that is not listed is treated the same as an unfinished one.
			if (item == null || !item.Done)
				return Loca.research_not_available;

			return LocaContext.Null;
		} // func
	} // class
} // ns
