/*
 * When the skill ends, creates one new buff per affected entity from the template, with the caster
 * as source, and targets it at that entity; without a template nothing happens.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillApplyOneShotBuffOnEnd : SkillComponent
	{
		[OwnChild, Persist, AllowInplace]
		private EntityTemplate buffTemplate;


		public override void OnEnd()
		{
			if (this.buffTemplate != null)
			{
				foreach (Entity target in this.Skill.affectedEntities)
				{
					Buff b = Buff.Create(this.Skill.Master, this.buffTemplate);
					b.AddTarget(target);
				}
			}
		}
	}
}
