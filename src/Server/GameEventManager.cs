/*
 * Gathers payday, dungeon tier changes and full focus points into one GameEvent per owner that
 * other code can register on. The subscriptions are made only on first creation. The static Raise
 * looks up an owner's instance and does nothing if there is none.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class GameEventManager : ManagerComponent<GameEventManager>, IComponentCreationCallback      
    {
        public GameEventManager()
        {
        }

        /// <summary>
        /// Each access builds a new registrar for the named event on this component.
        /// </summary>
        public EventRegistrar<System.Action<GameEventType>, GameEventType> GameEvent { get { return new EventRegistrar<System.Action<GameEventType>, GameEventType>(this, "GameEvent"); } }
        public void Raise(GameEventType gameEvent)
        {
            GameEvent.Raise(gameEvent);
        }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                var payday = PaydayCounter.Payday;
                payday.Register(RaisePayday);

                var playerStats = ManagerComponent<PlayerStats>.GetInstance(Owner, true);
                if (playerStats != null)
                {
                    playerStats.TierChanged.Register(OnTierChanged);
                }
                Entity.Cmp<ImpersonateManager>().FocusPointsChanged.Register(FocusPointsChanged);
            }
        }

        /// <summary>
        /// Only tiers 2 and 3 raise an event; any other tier is ignored.
        /// </summary>
        void OnTierChanged(int t)
        {
            if (t == 2)
            {
                Raise(GameEventType.DungeonTier2);
            }
            else if (t == 3)
            {
                Raise(GameEventType.DungeonTier3);
            }
        }


        void RaisePayday()
        {
            Raise(GameEventType.Payday);
        }

        /// <summary>
        /// Raises PopulationLimitReached on every change to focus points while they are at or above
        /// the maximum.
        /// </summary>
        void FocusPointsChanged()
        {
            var imp = Entity.Cmp<ImpersonateManager>();
            if (imp.FocusPoints >= imp.FocusPointsMax)
            {
                Raise(GameEventType.PopulationLimitReached);
            }
        }

        public static void Raise(GameEventType gameEvent, OwnerEn owner)
        {
            var ge = GetInstance(owner, true);
            if (ge != null)
            {
                ge.Raise(gameEvent);
            }
        }
    }
}
