/*
 * A SkillBuff that buffs each affected entity only when a random chance roll on probability
 * succeeds; the default is 100.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillBuffWithProbability : SkillBuff
	{
		[Persist]
		private float probability = 100f;


		public override void OnEntityAffected(Entity target)
		{
			if (RandomUtil.NextChance(this.probability))
			{
				base.OnEntityAffected(target);
			}
		}
	}
}
