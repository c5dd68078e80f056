/*
 * Plays a localized voice line as a 3D sound that follows this object, through the MasterAudio
 * group dialog-3d. The first play of a loca id loads its localized clip and adds it as a variation
 * named by that id, and later plays reuse it. Stop halts the remembered variation if it is still
 * playing.
 */
using System;
using static Seltalia.Shared.Loca;
using UnityEngine;
using DarkTonic.MasterAudio;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class Dialog3D : MonoBehaviour
	{
		/// <summary>
		/// Static, so one listener list covers every Dialog3D.
		/// </summary>
		public static Action<Dialog3D, Entry> OnDialog3DStarted;
		public Action<Dialog3D> OnDialog3DStopped;
		private SoundGroupVariation soundGroupVariation;
		
		public void Play(Entry loca)
		{
			if (!MasterAudio.HasVariation("dialog-3d", loca.id))
			{
				var clip = LocaManager.LoadAudioLocalizedAsset(loca.id);
				MasterAudio.CreateGroupVariationFromClip("dialog-3d", clip, loca.id, 1, 1);
			}
			var result = MasterAudio.PlaySound3DFollowTransform("dialog-3d", transform, 1, null, 0, loca.id);
			if (result != null)
			{
				soundGroupVariation = result.ActingVariation;
				if (OnDialog3DStarted != null)
				{
					OnDialog3DStarted(this, loca);
					soundGroupVariation.SoundFinished += OnSoundFinished;
				}
			}
		}
		
		public void Stop()
		{
			if (soundGroupVariation != null && soundGroupVariation.IsPlaying)
			{
				soundGroupVariation.Stop();
			}
		}
		
		private void OnSoundFinished()
		{
			if (OnDialog3DStopped != null)
				OnDialog3DStopped(this);
		}
	}
}
