/*
 * Two filters that drop entities by buff resistance or by an aspect vulnerability. An entity
 * lacking the component the test needs passes.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillEntityFilterNotResisting : SkillEntityFilter
	{
		[Persist]
		private BuffPartCategoriesEn resistance;

		public override bool IsAffected(Entity entity)
		{
			var buffManager = entity.Cmp<BuffManager>();
			if (buffManager == null) return true;

			return !buffManager.HasResistance(resistance);
		}

		public override void RegisterEntityChanges(Entity e)
		{
			// A resistance change re-runs Skill.CheckAffectedUnits. CmpOrAdd is used here instead
			// of Cmp, so there is no null branch like the one in IsAffected.
			e.CmpOrAdd<BuffManager>().OnResistanceChanged.Register0(Skill.CheckAffectedUnits);
		}

		public override void UnregisterEntityChanges(Entity e)
		{
			e.CmpOrAdd<BuffManager>().OnResistanceChanged.Unregister(Skill.CheckAffectedUnits);
		}
	}

	public class SkillEntityFilterNoVulnerability : SkillEntityFilter
	{
		[Persist]
		private Aspect vulnerability;

		public override bool IsAffected(Entity entity)
		{
			// Only IsAffected is overridden, so no change events are hooked for vulnerability.
			return entity.Combat == null || !entity.Combat.IsVulnerable(vulnerability);
		}
	}
}
