/*
 * Holds an inspector-set table of laughter sounds and plays one by index, either unconditionally
 * or only while the camera views a given terrain region.
 */
using System;
using UnityEngine;
using Seltalia.Shared;


namespace Seltalia.Client
{
	public class EvilLaughterManager : EvilBehaviour
	{
		[Serializable]
		public struct LaughterEntry
		{
			[Sound] public string sound;
			public LocaSerializable loca;
		}
		
		[SerializeField]
		public LaughterEntry[] laughters;
		
		
		public static EvilLaughterManager instance;
		
		protected override void OnEvilEnable ()
		{
			instance = this;
		}

		protected override void OnEvilDisable ()
		{
			instance = null;
		}
		
		[RPCTarget]
		static void Laugh (EvilTerrain region, int laughterIndex)
		{
			if (instance == null)
			{
				return;
			}
			
			// The laugh is gated by region, so players viewing other terrain hear nothing.
			if (GodsCamera.instance.CurrentTerrain == region)
			{
				LaughAlways(laughterIndex);
			}
		}
		
		public static void LaughAlways (int laughterIndex)
		{
			// Out-of-range indices, empty sound names and a missing instance are ignored. A null
			// GameObject makes SoundManager play the sound at the world origin.
			if (instance != null && laughterIndex >= 0 && laughterIndex < instance.laughters.Length && !string.IsNullOrEmpty(instance.laughters[laughterIndex].sound))
			{
				SoundManager.PlaySound(null, instance.laughters[laughterIndex].sound);
			}
		}
	}
}
