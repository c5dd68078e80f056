/*
 * Plays a looping idle sound on the trap while the synchronized flags show it enabled, not
 * deactivated and alive. The sound stops when any of these changes and when the object is
 * destroyed.
 */
using UnityEngine;
using Seltalia.Shared;
using DarkTonic.MasterAudio;

namespace Seltalia.Client
{
    public class TrapClient : EvilBehaviour, ISynchDataUpdate
    {
        [Sound(LoopAllowEn.Looped)]
        public string idleSound;

        private PlaySoundResult idleAudioSource;

        [SynchFrom(12598)]
        private bool isEnabled;

        [SynchFrom(48145)]
        private int deactivated;

        [SynchFrom(57683)]
        private bool alive;

        bool ShouldPlayIdle
        {
            get
            {
                return isEnabled && deactivated == 0 && alive;
            }
        }

        protected override void EvilDestroy()
        {
            if (idleAudioSource != null)
            {
                SoundManager.StopSound(idleAudioSource);
            }

            base.EvilDestroy();
        }

        public void OnAfterPropertySynch()
        {
            // The sound starts or stops only when the state changes, so repeated syncs with the
            // same values neither restart the loop nor stack a second one.
            if (ShouldPlayIdle && idleAudioSource == null)
            {
                idleAudioSource = SoundManager.PlaySound(gameObject, idleSound, true);
            }
            else if (!ShouldPlayIdle && idleAudioSource != null)
            {
                SoundManager.StopSound(idleAudioSource);
                idleAudioSource = null;
            }
        }
    }
}
