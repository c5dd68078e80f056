/*
 * Plays a sound on a skill event's target. When an end event is configured, it tracks the sound so
 * it can be stopped on that event or on cancel. Tracked sounds are stored both as Target entries
 * and in a map from Target to the play result.
 */
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using Seltalia.Shared;
namespace Seltalia.Client
{
    [AddComponentMenu("Effects/Visualization: Sound")]
	public class EffectVisualizationSound : EffectStageHandler
	{
		public SkillEvent startTime = SkillEvent.Effect;
		public SkillEvent endTime;

		public AnimationCastEffectTargetEn target;
        [Sound]
        public string sound;

        /// <summary>
        /// Result of the most recent play; it is cleared when that same sound is stopped.
        /// </summary>
        PlaySoundResult playingSound;
        private readonly Dictionary<Target, PlaySoundResult> playingSounds = new Dictionary<Target, PlaySoundResult>();
		public override void OnEvent (SkillEvent ev)
		{
			if(ev == startTime)
			{
				GameObject anim = this.esr.FindTarget(this.target);
			    // The third argument tells the sound manager whether an end event is configured
			    // for this sound.
			    this.playingSound = SoundManager.PlaySound(anim, this.sound, this.endTime != SkillEvent.None);
			    // Sounds with no end event, or with no play result, are not recorded, so
			    // DestroySounds never stops them.
			    if (this.endTime != SkillEvent.None && playingSound != null)
			    {
			        Target curSound = this.CreateTarget();
			        curSound.created = this.playingSound.ActingVariation.gameObject;
			        curSound.target = anim;
			        this.targets.Add(curSound);
			        this.playingSounds[curSound] = this.playingSound;
			    }
			}

			if(ev == this.endTime)
			{
				this.DestroySounds();
			}
		}

        public override void OnCancelEffekt()
        {
            if (endTime != SkillEvent.None)
            {
                DestroySounds();
            }
        }

	    void DestroySounds()
	    {
            // Walks backward so that RemoveAt does not skip entries; only targets from the current
            // execution and cookie are stopped and removed.
            for (int i = targets.Count - 1; i >= 0; i--)
	        {
	            var target = this.targets[i];
	            if (target.executionId == this.esr.ExecutionId && target.cookie == this.cookie)
	            {
                    PlaySoundResult tracked;
                    if (this.playingSounds.TryGetValue(target, out tracked))
                    {
                        SoundManager.StopSound(tracked);
                        this.playingSounds.Remove(target);
                        if (this.playingSound == tracked)
                        {
                            this.playingSound = null;
                        }
                    }
                    this.targets.RemoveAt(i);
	            }
	        }
	    }
	}
}
