/*
 * Runs one room-blessing trip from a skill and room pair. It walks to a random point inside the
 * room. If it arrives and the room has IRoomWithEfficiency, it casts the skill on that room. The
 * room is copied into its own field on push and cleared on pop.
 */
using System;
using System.Collections.Generic;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    public class BarthasImproveRoom : ActivityData<Pair<Skill, Entity>>, IActivityPerformAll, IBrainDescription
    {
        public ActivityInfo ActivityInfo
        {
            // Reports Motivate only while the target room is valid and has IRoomWithEfficiency.
            get { return new ActivityInfo
            {
                ActivityDescription = Seltalia.Shared.Loca.activity_unknown,
                ActivityType = Data.Second.IsValid() && Data.Second.Has<IRoomWithEfficiency>() ? ActivityTypeEn.Motivate : ActivityTypeEn.Nothing
            }; }
        }


        [Persist, Hidden]
        private Entity room;

        public override void OnPush()
        {
            base.OnPush();

            room = Data.Second;
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            Log("Lets bless room {0}", room);

            if (!room.IsValid())
            {
                yield return Wait(4f);
                yield break;
            }
                
            
            // Polls every 0.7 seconds and ends the move once inside. InsideRoom also returns true
            // for an invalid room, so the move stops as well if the room vanishes.
            Mover.Thought.Every(0.7f).When(InsideRoom).Stop();
            Thought.StopWhenInvalid(room);

            // Move to a random spot within the room
            yield return Move(room.Area.Random.GetRandomPoint());
            
            if (InsideRoom() && room.Has<IRoomWithEfficiency>())
            {
                Log("Going to buff room {0}", room);
                yield return Wait(Data.First, Skill.SkillData.FromTarget(room));
            }
            else
            {
                yield return Wait(2);
            }
        }

        public override void OnPop()
        {
            base.OnPop();

            room = null;
        }

        private bool InsideRoom()
        {
            if (!room.IsValid())
                return true;

            Room r = Room.Get(Entity.Location.Tile);
            return r != null && r.Entity == room;
        }
    }
}
