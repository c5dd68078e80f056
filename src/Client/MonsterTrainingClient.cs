/*
 * Client side of a trainable monster. It receives the ring menu templates and the current training
 * from sync, and raises an event when the training changes.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Client
{
    public class MonsterTrainingClient : RingMenuProviderClient
    {
        public event Action OnCurrentTrainingChanged;

        [System.NonSerializedAttribute]
        [SynchFrom((ushort)22232, Synced = false)]
        protected Template[] ringMenu = new Template[0]; //normaly the ringmenu is created on the server side only, but we need the template id's for existing monsters so we send them

        [SynchFrom((ushort)63948, Synced = false)]
        public float CurrentTotalTrainingTime { get; private set; }
        public TrainingOption CurrentTraining { get; private set; }

        /// <summary>
        /// Sync target: stores the new option and then raises OnCurrentTrainingChanged, so
        /// listeners read the new value.
        /// </summary>
        [SynchFrom(16921, Synced = false)]
        private void CurrentTrainingChanged(TrainingOption training)
        {
            CurrentTraining = training;
            if (OnCurrentTrainingChanged != null)
                OnCurrentTrainingChanged();
        }

        /// <summary>
        /// Copies the synced templates into the base menu field before the base builds items, so
        /// the menu reflects the latest sync.
        /// </summary>
        public override RingMenuItemClient[] GetRingMenu()
        {
            menu = ringMenu;
            return base.GetRingMenu();
        }

        public class TrainingOption
        {
            public float TrainingTime = 60;
            public OptionEn Option;
            public Template Template;
            public float TimeAlreadyDone;
            public int ReservedFocusPoints;

            public enum OptionEn
            {
                MonsterUpgrade,
                UltimateSkill
            }
        }
    }
}
