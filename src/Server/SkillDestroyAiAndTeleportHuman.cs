using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;
#if SERVER
using Seltalia.Server.Skills;
#endif

namespace Seltalia.Server
{
	public class SkillDestroyAiAndTeleportHuman : SkillComponent
	{
		[Persist] float delay;

		public override void OnEntityAffected (Entity e)
		{
			AI.Updater.AddTimedEvent (DestroyOrTeleport, delay).Cookie = e;
		}

		void DestroyOrTeleport (float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
		{
			var e = timedEvent.Cookie as Entity;
			if (!e.IsValid ()) return;

			var owner = e.Owner;
			if (owner.IsHuman ()) {
				var dungeonHeart = DungeonHeart.GetInstance (owner);
				if (dungeonHeart != null) {
					e.Location.Position = dungeonHeart.AttackSpot;
				} else if (e.Combat != null) {
					e.Combat.Kill ();
				}
			} else {
				World.Destroy (e);
			}
		}
	}
}
