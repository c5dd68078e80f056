/*
 * Ring menu item carrying a training template, a time and an optional instructor index; a click
 * hands the item itself to a MonsterTraining through SetTrainingOption.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class MonsterTrainingItem : RingMenuItem
    {
        [ConstantAttribute, PersistAttribute, SynchAttribute]
        public EntityTemplate Template;

        [ConstantAttribute, PersistAttribute]
        public float Time;

        [DescriptionAttribute("Set to >=0 to mark this item as the one to use when placed on a workstation with a preset instructor index")]
        [PersistAttribute, ConstantAttribute, SynchAttribute]
        public int InstructorIndex = -1; //-1 means 'This is not for instructors'

        public MonsterTrainingItem()
        {
        }

        /// <summary>
        /// The provider's own MonsterTraining is used first, otherwise the trainee of the
        /// instructor picked by FindSelectedWorkstation. If neither yields a trainee, including an
        /// instructor with nobody training, the click returns error_upgrade_tier_reached.
        /// </summary>
        protected override LocaContext OnClickImpl(RingMenuProvider provider)
        {
            MonsterTraining training = provider.Entity.Cmp<MonsterTraining>();
            if (training == null)
            {
                MonsterInstructor instructor = MonsterTrainingGenericTierItem.FindSelectedWorkstation(provider);
                if (instructor != null)
                {
                    training = instructor.Trainee;
                }
            }
            if (training == null) return (LocaContext)Loca.error_upgrade_tier_reached;

            training.SetTrainingOption(this);

            return LocaContext.Null;
        }
    }
}
