/*
 * Ring menu item that sets the training option index on the trainee of a monster instructor. Its
 * static lookup decides which instructor a ring menu provider refers to, and MonsterTrainingItem
 * shares that lookup.
 */
using System.Linq;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class MonsterTrainingGenericTierItem : RingMenuItem
    {
        [ConstantAttribute, PersistAttribute, DescriptionAttribute("Index into the MonsterTrainingProvider list of available training options for the future trainee. -1 means 'back to default XP'")]
        [SynchAttribute]
        int TrainingIndex;

        public MonsterTrainingGenericTierItem()
        {
        }

        /// <summary>
        /// With no instructor the click ends quietly, and an instructor without a trainee only logs
        /// a failure. Every path returns LocaContext.Null.
        /// </summary>
        protected override LocaContext OnClickImpl(RingMenuProvider provider)
        {
            MonsterInstructor instructor = FindSelectedWorkstation(provider);
            if (instructor == null) return LocaContext.Null;

            if (instructor.Trainee != null)
            {
                instructor.Trainee.SetTrainingOptionIndex(this.TrainingIndex);
            }
            else
            {
                LoggingBase<IComponent>.Fail("MonsterTrainingItem clicked, but there is nobody training here. That was possible but nowadays, the icon should have been hidden. Tell Dana.");
            }

            return LocaContext.Null;
        }

        /// <summary>
        /// Lookup order: the instructor on the selected workstation, then the first instructor with
        /// no trainee, then the first instructor at all. Returns null when there is no
        /// RoomCollection, no workstations or no instructor among them.
        /// </summary>
        public static MonsterInstructor FindSelectedWorkstation(RingMenuProvider provider)
        {
            RoomCollection roomCollection = provider.Entity.Cmp<RoomCollection>();
            if (roomCollection == null) return null;
            
            //Perfect world: This is the instructor the player slected with a click on it
            if (roomCollection.SelectedWorkstation != null)
            {
                MonsterInstructor instructor = roomCollection.SelectedWorkstation.Entity.Cmp<MonsterInstructor>();
                if (instructor != null) return instructor;
            }

            if (!roomCollection.HasWorkstations) return null;

            //Unhappy world: This is the fallback for random item usage: Try to find an unused instructor
            foreach (Workstation workstation in roomCollection.Workstations)
            {
                MonsterInstructor instructor = workstation.Entity.Cmp<MonsterInstructor>();
                if (instructor != null && instructor.Trainee == null) return instructor;
            }

            // Example: with workstations A (busy instructor), B (no instructor) and C (busy
            // instructor) and no selection, the loop finds no free instructor, so A is returned.
            return roomCollection.Workstations.Select(w => w.Entity.Cmp<MonsterInstructor>()).FirstOrDefault(m => m != null);
        }
    }
}
