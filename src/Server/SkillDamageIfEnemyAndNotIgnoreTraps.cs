/*
 * Applies SkillDamage only to enemies of the caster that lack IgnoreTraps; others take nothing.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;

	public class SkillDamageIfEnemyAndNotIgnoreTraps : SkillDamage
	{
		public override void OnEntityAffected(Entity target)
		{
			if (Combat.AreEnemies(this.Skill.Master, target))
			{
				if (!target.Has<IgnoreTraps>())
				{
					base.OnEntityAffected(target);
				}
			}
		}
	}
}
