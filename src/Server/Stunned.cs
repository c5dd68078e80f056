using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// If entity is stuned it will do nothing.
    /// </summary>
    public class Stunned : Activity, IBrainDescription
    {
        public ActivityInfo ActivityInfo 
        {
            get
            {
                // Let others kill me...
                FightActivity fightActivity = Entity.Cmp<FightActivity>();
                // While a fight is running on this entity the stunned state is reported as a
                // fight; otherwise it reports doing nothing.
                if (fightActivity !=null && fightActivity.Running)
                    return new ActivityInfo { ActivityDescription = Loca.activity_fight, ActivityType = ActivityTypeEn.Stunned };
                // ... or i'll do it by myself afterwards
                return new ActivityInfo { ActivityType = ActivityTypeEn.Nothing };
            }
        }

        public override void OnPush()
        {
            base.OnPush();
            // Stunned has no work of its own: it ends as soon as the combat stun deactivates.
            Thought.WhenEvent(Entity.Combat.Stunned.OnDeactivated).Stop();
        }
    }
}
