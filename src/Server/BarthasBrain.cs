/*
 * Runs an entity's endless idle loop. On each pass a chance roll either improves a random room of
 * the owner or makes the entity wander. The room branch pushes a BarthasImproveRoom activity with
 * the room skill; the wander branch walks to a free nearby spot and rests. PerformAll never
 * finishes by itself, and the activity may start only in the owner's home region, reporting itself
 * as idle.
 */
using System.Collections.Generic;
using System.Linq;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class BarthasBrain : ActivityFightAware, IActivityPerformAll, IActivityPriorized, IBrainStartActivityDeactivatable, IBrainDescription
    {
        #region Persist

        /// <summary>
        /// Template of the owned child skill handed to BarthasImproveRoom; if no child matches it,
        /// the room branch yields nothing.
        /// </summary>
        [OwnChild, Persist, EvilRequireComponent(typeof(Skill))]
        private EntityTemplate buffRoomSkill;

        #endregion

        #region IActivityPriorized Members

        public int ActivityPriority
        {
            get { return 50; }
        }

        #endregion

        #region IActivityPerform Members

        public IEnumerable<BrainInstruction> PerformAll()
        {
            // The loop has no exit. When a room is found but the skill child is missing, nothing
            // is yielded and the next roll follows at once.
            while (true)
            {
                if (RandomUtil.NextChance(30f))
                {
                    Room room = FindRandomRoom();
                    if (room != null)
                    {
                        Skill skill = Entity.Child<Skill>(buffRoomSkill);

                        if (skill != null)
                        {
                            // Pushes the improve-room activity and resumes only when it ends; the
                            // 2-second wait after it spaces out the blessings.
                            yield return Wait(Entity.CmpOrAdd<BarthasImproveRoom>(),
                                             new Pair<Skill, Entity>(skill, room.Entity));
                            yield return Wait(2f);
                        }
                    }
                }
                else
                {
                    Log("Just idleing around");
                    ArcSlice arc = ArcSlice.FromCircle(10, 20);

                    // Caps each wander with a mover thought that stops the move every 5 seconds.
                    Mover.Thought.Every(5f).Stop();

                    yield return MoveIfPossible(ServerUtils.GetFreeSpot(arc, ServerUtils.GetCostField(this.Entity),
                                                                        this.Entity.Location.location));

                    yield return Wait(3f);
                }
            }
        }

        private Room FindRandomRoom()
        {
            // Only rooms of the entity's owner without NoRoomAllowed are candidates; an empty set
            // gives null, which skips the room branch.
            Room[] rooms = World.CmpList<Room>(Entity.Owner).Where(r => !r.Entity.Has<NoRoomAllowed>()).ToArray();
            if (rooms.Length == 0)
                return null;

            return rooms.RandomItem();
        }

        #endregion

        #region IBrainStartActivityDeactivatable Members

        public bool CanBeUsedAsStartActivity
        {
            get { return this.Entity.Region == Region.GetHomeRegion(Entity.Owner); }
        }

        #endregion

        #region IBrainDescription Members

        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo
                           {
                               ActivityDescription = Seltalia.Shared.Loca.activity_idle,
                               ActivityType = ActivityTypeEn.Nothing
                           };
            }
        }
        #endregion
    }
}
