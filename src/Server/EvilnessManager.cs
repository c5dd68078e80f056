/*
 * Holds an owner's synced, persisted evilness total and raises OnEvilnessGained whenever it is
 * assigned after initialisation. GiveEvilness adds to the owner and, in team modes, gives the same
 * amount to every ally that has a real owner.
 */
using Seltalia.Shared;

namespace Seltalia.Server
	{
	public class EvilnessManager : ManagerComponent<EvilnessManager>
		{
		[Synch]
		[Persist]
		float evilness;

		public EventRegistrar OnEvilnessGained { get { return new EventRegistrar(this, "OnEvilnessGained"); } }

		public float Evilness
			{
			get { return evilness; }
			private set
				{
				evilness = value;
				// Raised on every assignment, including decreases, but not while the entity is
				// still initialising.
				if (Entity.IsInitialized(this)) OnEvilnessGained.Raise();
				Dirty_EvilnessManager.Evilness(this, evilness);
				}
			}

		[RPCTarget]
		static void GiveEvilnessCheat(float amount, Player sendingPlayer)
			{
			// Applies only to the sending player's own manager.
			var manager = GetInstance(sendingPlayer.Owner, true);
			manager.Evilness += amount;
			}

		public static void GiveEvilness(OwnerEn owner, float amount)
			{
			// In TeamDeathmatch or TeamDomination each ally gets the full amount rather than a
			// split; e.g. giving 10 in a three-player alliance adds 10 to each player, 30 in
			// total.
			if (ServerUtils.CurrentGameMode == GameMode.TeamDeathmatch || ServerUtils.CurrentGameMode == GameMode.TeamDomination)
				{
				var stats = ManagerComponent<PlayerStats>.GetInstance(owner, false);
				if (stats != null && stats.Alliance != AllianceEn.None)
					{
					foreach (var ps in World.CmpList<PlayerStats>())
						{
						Assert(ps, ps.Entity.Owner != OwnerEn.Invalid, "PlayerStats has invalid owner");
						if (ps != stats && ps.Alliance == stats.Alliance && ps.Entity.Owner != OwnerEn.None)
							{
							var em = ps.Entity.Cmp<EvilnessManager>();
							if (em != null) em.Evilness += amount;
							}
						}
					}
				}
			GetInstance(owner, true).Evilness += amount;
			}
		}
	}
