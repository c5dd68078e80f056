/*
 * Plays an ambient 3D sound at this object. The sound is evil or good depending on the owner of
 * the terrain sector at its trigger point, and is always evil when the closest terrain is an
 * InsideTerrain. On an owner change the current sound fades out as lastSoundResult while the new
 * one fades in. Updates run only from such a switch until the old sound reaches volume 0 and is
 * stopped.
 */
using UnityEngine;
using Seltalia.Client;
using DarkTonic.MasterAudio;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[UpdateSpread(10)]
	public class AtmoSound : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate {
	
		private Sector sector;
		private bool isEvil;
		
		private PlaySoundResult soundResult;
		private PlaySoundResult lastSoundResult;
		
		[Sound]
		[SerializeField] private string atmoSoundEvil;
		[Sound]
		[SerializeField] private string atmoSoundGood;
		
		
		#region IEvilUpdateBase implementation
		
		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
		
		#endregion

		#region IEvilUpdate implementation
		
		void IEvilUpdate.EvilUpdate ()
		{
			// Stops the faded-out sound once its volume reaches 0, then stops updating.
			if (lastSoundResult != null &&
				lastSoundResult.ActingVariation.VarAudio.volume == 0)
			{
				lastSoundResult.ActingVariation.Stop(false);
				lastSoundResult = null;
			}

			if (lastSoundResult == null)
				UnregisterUpdate();
		}
		
		#endregion

		protected override void EvilStart()
		{
			base.EvilStart();

			if (lastSoundResult == null)
				UnregisterUpdate();

			// The sector is looked up at the EvilificationTarget trigger position when one exists,
			// otherwise at this transform's position.
			Vector3 spawnPos;
			var evilTarget = GetComponent<EvilificationTarget>();
			if (evilTarget != null){
				spawnPos = transform.TransformPoint(evilTarget.triggerPosition);
			}else{
				spawnPos = transform.position;
			}
			
			var terrain = EvilTerrain.GetClosestTerrain(spawnPos);
			if (terrain is InsideTerrain)
			{
				StartOrUpdateSound(true);
			}
			else
			{
				sector = TerrainSectors.GetSector(spawnPos.ToPos(), this, true);
				if (sector != null)
				{
					// Subscribed here and removed again in EvilDestroy.
					sector.OwnerChanged += OnOwnerChanged;
					StartOrUpdateSound(sector.owner);
				}
			}
		}
		
		protected override void EvilDestroy()
		{
			if (soundResult != null && soundResult.ActingVariation != null)
				soundResult.ActingVariation.Stop(false);
			soundResult = null;

			if (lastSoundResult != null && lastSoundResult.ActingVariation != null)
				lastSoundResult.ActingVariation.Stop(false);
			lastSoundResult = null;

			if (sector != null)
			{
				sector.OwnerChanged -= OnOwnerChanged;
			}
			sector = null;
			base.EvilDestroy();
		}

		
		private void OnOwnerChanged(Sector sector, OwnerEn newOwner)
		{
			StartOrUpdateSound(newOwner);
		}

		
		private void StartOrUpdateSound(OwnerEn owner)
		{
			StartOrUpdateSound(OwnerClient.IsOwnerEvil(owner));
		}
		
		private void StartOrUpdateSound(bool newIsEvil)
		{
			// A switch happens only when a sound is playing and the two sound names differ. Any
			// older fading sound is cut off, so at most one sound fades out at a time.
			if (isEvil != newIsEvil && soundResult != null && atmoSoundEvil != atmoSoundGood)
			{
				if (lastSoundResult != null)
					lastSoundResult.ActingVariation.Stop(false);	
				soundResult.ActingVariation.FadeOutNow();
				lastSoundResult = soundResult;
				soundResult = null;

				RegisterUpdate();
			}
			if (soundResult == null)
			{
				isEvil = newIsEvil;
				if (isEvil)
				{
					if (!string.IsNullOrEmpty(atmoSoundEvil))
					{
                        soundResult = MasterAudio.PlaySound3DAtTransform(atmoSoundEvil, transform);
					}
				}
				else
				{
					if (!string.IsNullOrEmpty(atmoSoundGood))
					{
						soundResult = MasterAudio.PlaySound3DAtTransform(atmoSoundGood, transform);
					}
				}
				
				if (soundResult != null)
				{
					// The new sound starts silent and fades up to the 3D sound-effect volume over
					// the variation's own fadeInTime.
					soundResult.ActingVariation.VarAudio.volume = 0;
					float vol = SoundManager.GetSoundFx3DVolume();
					soundResult.ActingVariation.FadeToVolume(vol, soundResult.ActingVariation.fadeInTime);
				}
			}
		}
	}
}
