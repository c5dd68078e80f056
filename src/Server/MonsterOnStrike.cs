/*
 * Keeps a striking monster idling in the throne room's strike area for as long as Data.IsStriking
 * holds, and shows its strike reason. EffectivePriority gates the activity on the strike and makes
 * the monster drop evil interest in its other activities. OnPush notifies the player once per
 * strike and keeps the reason current, and OnPop clears the synced display state.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class MonsterOnStrike : MonsterActivity, IActivityPerformAll, IBrainDescription
    {
        [Synch]
        bool strikeOnPosition = false;

        [Synch]
        AnimationPropsEn reason;

        public override float BasePriority => Constants.Instance.PriorityOnStrike;

        bool StrikeOnPosition
        {
            get { return strikeOnPosition; }
            set { Set(ref strikeOnPosition, value); }
        }

        AnimationPropsEn Reason
        {
            get { return reason; }
            set { Set(ref reason, value); }
        }

        /// <summary>
        /// Persisted so that the strike notification is sent once per strike; it is reset only when
        /// EffectivePriority sees that the strike is over.
        /// </summary>
        [Hidden]
        [Persist]
        bool informedPlayer;

        public override float EffectivePriority
        {
            get
            {
                if (!Data.IsStriking)
                {
                    informedPlayer = false;
                    return 0;
                }
                // Every activity on the entity, this one included, drops its evil interest, except
                // a MonsterTraining whose stasisWhileTraining is set.
                foreach (var a in Entity.CmpList<MonsterActivity>())
                {
                    if (!(a is MonsterTraining) || !((MonsterTraining) a).stasisWhileTraining)
                    {
                        a.StopEvilInterest();
                    }
                }
                return base.EffectivePriority;
            }
        }

        public override void OnPush()
        {
            base.OnPush();

            // The reason is refreshed every 2.4 s, and once right away so it is set before the
            // first tick.
            Thought.Every(2.4f).Do(SetReason);
            SetReason();
            if (!informedPlayer)
            {
                informedPlayer = true;
                NotificationManager manager = Entity.GetManager<NotificationManager>(false);
                if (manager!=null)
                {
                    manager.Notify(NotificationType.Strike, Entity);
                }
            }
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            var tr = ThroneRoom.GetInstance(Entity.Owner);
            if (tr == null)
            {
                yield return Abort();
            }
            // The slice covers the whole strike circle and is used to find a free spot near its
            // center.
            ArcSlice slice = ArcSlice.FromCircle(tr.StrikeAreaRadius);
            while (true)
            {
                if (!Data.IsStriking)
                {
                    yield return Stop();
                }
                // Outside the strike radius, the on-position flag is cleared while walking back.
                // Once inside, the monster stays put for 15 to 25 seconds before checking again.
                if (!Entity.Location.Position.InRange(tr.StrikeAreaCenter, tr.StrikeAreaRadius))
                {
                    StrikeOnPosition = false;
                    Pos p = tr.StrikeAreaCenter;
                    p = ServerUtils.GetFreeSpot(slice, Entity.Owner, p);
                    yield return MoveIfPossible(p, 0);
                }
                StrikeOnPosition = true;
                yield return Wait(RandomUtil.NextFloat(15, 25));
            }
        }

        public override void OnPop()
        {
            base.OnPop();
            StrikeOnPosition = false;
            Reason = AnimationPropsEn.Nothing;
        }

        private BrainInstruction SetReason()
        {
            Reason = Data.GetStrikeReason();
            return null;
        }

        public ActivityInfo ActivityInfo => new ActivityInfo
        {
            ActivityDescription = Loca.activity_angry,
            ActivityType = ActivityTypeEn.Angry
        };
    }
}
