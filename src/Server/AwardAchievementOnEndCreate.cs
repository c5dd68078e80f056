/*
 * Grants a platform achievement to the owner when the entity is first created. Reloaded entities
 * and invalid owners are skipped.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class AwardAchievementOnEndCreate : IComponent, IComponentCreationCallback
	{
		[Constant]
		[Persist]
		private SteamAchievement achievement;

		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated && !this.Entity.Owner.IsInvalid())
			{
				RGlobalPlatformManager.SetAchievement(this.Entity.Owner, achievement);
			}
		}
	}
}
