/*
 * Tracks which monster the upgrade ring holds and relays that monster's training changes through
 * its own events.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
    public class UpgradeRingGimmickClient : EvilBehaviour
    {
        public event Action OnTraineeChanged;
        public event Action OnTrainingChanged;

        public MonsterTrainingClient Trainee { get; private set; }

        /// <summary>
        /// Sync target: unhooks the old trainee's training event, hooks the new one, then raises
        /// OnTraineeChanged. A new trainee without a MonsterTrainingClient leaves Trainee null.
        /// </summary>
        [SynchFrom(18833)]
        private void OnTrainee(GameObject oldTrainee, GameObject newTrainee)
        {
            if (oldTrainee != null)
            {
                MonsterTrainingClient training = oldTrainee.GetComponent<MonsterTrainingClient>();
                if (training != null)
                    training.OnCurrentTrainingChanged -= TrainingChanged;
            }

            Trainee = newTrainee != null ? newTrainee.GetComponent<MonsterTrainingClient>() : null;

            if (Trainee != null)
                Trainee.OnCurrentTrainingChanged += TrainingChanged;

            if (OnTraineeChanged != null)
                OnTraineeChanged();
        }

        private void TrainingChanged()
        {
            if (OnTrainingChanged != null)
                OnTrainingChanged();
        }

        /// <summary>
        /// Unhooks the current trainee so its later training changes stop reaching this ring.
        /// </summary>
        protected override void OnEvilDisable()
        {
            base.OnEvilDisable();
            if (Trainee != null)
                Trainee.OnCurrentTrainingChanged -= TrainingChanged;
        }
    }
}
