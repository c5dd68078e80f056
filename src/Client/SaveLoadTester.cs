using System.IO;
using System.Linq;
using Seltalia.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Internal.Client
{
	/// <summary>
	/// Test driver (command line -saveload): saves the running game after a while and loads that
	/// save again, over and over. The delay is SaveAtTime seconds of game time, or, when that is
	/// negative, a random time between DelayMin and DelayMax.
	/// </summary>
	public class SaveLoadTester : MonoBehaviour
	{
		const string SaveName = "saveloadtester";

		public float DelayMin = 10f;
		public float DelayMax = 60f;
		public float SaveAtTime = -1f;

		float saveAt = -1f;
		bool saving;
		bool loadPending;
		NetworkClient subscribed;

		void Update()
		{
			var client = NetworkClient.Instance;
			if (client == null || !LoadingManager.HasGameServerStarted)
			{
				saveAt = -1f;
				return;
			}
			if (subscribed != client)
			{
				client.OnSavingGameFinished += SavingFinished;
				subscribed = client;
			}
			if (loadPending)
			{
				loadPending = false;
				Load();
				return;
			}
			if (saving)
				return;
			if (saveAt < 0f)
				saveAt = Time.time + (SaveAtTime >= 0f ? SaveAtTime : Random.Range(DelayMin, DelayMax));
			else if (Time.time >= saveAt)
			{
				saving = true;
				UnityEngine.Debug.Log("SaveLoadTester: saving '" + SaveName + "'");
				client.DoSaveGame(SaveName);
			}
		}

		void SavingFinished(bool success)
		{
			saving = false;
			saveAt = -1f;
			loadPending = success;
		}

		void Load()
		{
			var save = SceneInfo.GetSortedSaves(true, false).FirstOrDefault(s => s.SaveName == SaveName);
			if (save.SceneName == null)
			{
				LoggingBase<Object>.Error("SaveLoadTester: the save '{0}' was not found", SaveName);
				return;
			}
			subscribed = null;
			UnityEngine.Debug.Log("SaveLoadTester: loading " + Path.GetFileName(save.FileName));
			UtilsClient.InGameLoadGame(save, NetworkClient.Instance.LocalPlayer.Faction);
		}
	}
}
