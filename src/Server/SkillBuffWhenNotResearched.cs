/*
 * A SkillBuff that creates buffs only while the caster's owner has not researched the configured
 * item; removal on unaffect and on end still follows SkillBuff.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillBuffWhenNotResearched : SkillBuff
	{
		[Persist, NeedsInterfaceOrBase(typeof(ResearchItem))]
		private EntityTemplate researchItem;


		public override void OnEntityAffected(Entity target)
		{
			if (this.IsApplicable())
			{
				base.OnEntityAffected(target);
			}
		}

		public override bool IsApplicable()
		{
			return !RingMenuManager.IsResearched(this.Skill.Master.Owner, this.researchItem);
		}
	}
}
