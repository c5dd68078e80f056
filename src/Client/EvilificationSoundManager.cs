/*
 * Plays the evilification pop and plant sounds for map layers whose evilification changed.
 * Requests are batched so that each layer sounds at most once per frame, however often it was
 * reported. Requests made while no instance is enabled are lost.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

namespace Seltalia.Client
{
	public class EvilificationSoundManager : MonoBehaviour
	{
		public static EvilificationSoundManager Instance { get; private set; }

		/// <summary>
		/// This is a set, so repeated reports of one layer within a frame collapse into a single
		/// pair of sounds.
		/// </summary>
		private HashSet<CheapObjectLayer> layerChanged = new HashSet<CheapObjectLayer>();
		
		void OnEnable()
		{
			LoggingBase<UnityEngine.Object>.Assert(Instance == null, "You cannot create EvilificationSoundManager twice!");
			Instance = this;
		}

		void OnDisable()
		{
			LoggingBase<UnityEngine.Object>.Assert(Instance == this, "EvilificationSoundManager.Instance set but it's not us. Did you create it twice?");
			Instance = null;
		}
		
		public static void UpdateEvilificationOnLayer(CheapObjectLayer layer)
		{
			if (Instance == null)
			{
				return;
			}
			
			Instance.layerChanged.Add(layer);
		}
		
		void Update ()
		{
			if (this.layerChanged.Count > 0)
			{
				foreach (var layer in layerChanged)
				{
					MasterAudio.PlaySound3DAndForget("evilfication_pop", layer.transform);
					MasterAudio.PlaySound3DAndForget("evilfication_plant", layer.transform);
				}
				
				// Cleared after playing, so each report sounds only once.
				this.layerChanged.Clear();
			}
		}
	}	
}
