/*
 * PlayMaker action that, on entering its state, plays one randomly picked audio clip of the chosen
 * type from the owner's EffectData at the owner's position, then finishes at once. It plays
 * nothing when there is no target or no clips of that type, and it logs an error when EffectData
 * is missing.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Seltalia.Client {

	[ActionCategory(ActionCategory.Audio)]	
	public class PlayRandomSoundFromEffectData : FsmStateAction
	{
		[RequiredField, CheckForComponent(typeof(EffectData))]
		public FsmOwnerDefault gameObject;
		
		[RequiredField]
	    public EffectData.EffectAudioType audioType;
		
		[HasFloatSlider(0f,1f)]
		public FsmFloat volume = 1f;
			
		public override void Reset ()
		{
			gameObject = null;
	        volume = 1f;
	    }
	
		public override void OnEnter ()
		{		
			DoPlayRandomClip ();
			Finish ();
		}
		
		void DoPlayRandomClip()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget (this.gameObject);
			
			if (go == null)
				return;
						
			EffectData data = go.GetComponent<EffectData> ();
			if (data == null) {
				LogError ("Missing EffectData Component!");
				return;
			}
			
			AudioClip[] clips = data.GetAudioVariations (audioType);
			
			if (clips.Length == 0)
			{
				return;
			}
			
			var soundID = RandomUtil.Next (0, clips.Length);
			var clipToPlay = clips[soundID];
			// A null entry in the variations array is skipped silently, so that pick plays no
			// sound.
			if (clipToPlay != null) {
				AudioSource.PlayClipAtPoint (clipToPlay, go.transform.position, volume.Value);
			}
		}
	}
}
