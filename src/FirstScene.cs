/*
 * Startup behaviour that prepares the client and then chooses the first scene. Awake selects
 * keyboard-and-mouse input and reloads the config. Update advances a state counter across frames:
 * the continue check and the graphics, language and resource initialisation run in one frame, and
 * the next frame starts a benchmark, a save-load test or the main menu scene, chosen by
 * command-line arguments. After that, Update does nothing.
 */
using Seltalia.Shared;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Seltalia.Internal.Client;
using System;
using System.Linq;
using TeamUtility.IO;
using Debug = UnityEngine.Debug;
using Seltalia.Client;

public class FirstScene : MonoBehaviour
{
	static readonly Process process;
	static readonly Exception processStartException;
	
	int state;
	List<string> args = new List<string>(Environment.GetCommandLineArgs());
	private static int oneTimeResChange = 0;
	public static bool HACK_SUPPRESS_RESOLUTION_RESET_HACK = false;
	
	static FirstScene()
	{

	}

	void Awake()
	{
		// start hacked original input manager ;)
		InitStartupInputDevice();

		// load config file
		Config.ReloadConfig();

		if (processStartException != null)
		{
			processStartException.ModifyMessage("Quatetro Launcher startup exception: ");
			processStartException.Error();

			Application.Quit();
			return;
		}

		if (process != null)
		{
			Evil.Global.Info("Quatetro launcher was started");

			Evil.Global.Info("Set Resolution {0}x{1} fullscreen={2}", 150, 75, false);
			Screen.SetResolution(150, 75, false);
			ShowWindow(false);
		}

	}

	private static void InitStartupInputDevice()
	{
		InputAdapter.inputDevice = InputDevice.KeyboardAndMouse;
	}

	void Update()
	{
		switch (state)
		{
			case 0:
				try
				{
					// A false return leaves state at 0, so the check repeats next frame; an
					// exception is logged and startup continues.
					if (!QuatetroLauncherContinueWithGame()) return;
				}
				catch (Exception ex)
				{
					ex.Error();
				}

				state = 1;
				// Falls through so initialisation runs in the same frame as a passed check.
				goto case 1;
			case 1:
			{
				// Apply Target Frame:
				Application.targetFrameRate = Config.GraphicTargetFrameRate;
				Seltalia.Client.OptionsTabGraphics.ValidateConfig();

				AppGlobals.GraphicSettingsManager.ApplyConfigSettings();

				LocaManager.InitLanguage();

				ResManager.Init();
			}
				state++;
				break;

			case 2:
				HACK_SUPPRESS_RESOLUTION_RESET_HACK = false;

				// -benchmark wins when both flags are given; with neither, the configured main
				// menu scene loads.
				if (args.Contains("-benchmark"))
					SetupBenchmark();
				else if(args.Contains("-saveload"))
					SetupSaveLoad();
				else
					Application.LoadLevel(Config.MainMenuSceneName);

				// Moves to 3, which has no case, so later Updates do nothing.
				state++;

				break;
		}
	}

	/// <summary>
	/// Returns the argument after key, or def when key is absent or last; e.g. args "-scene banish"
	/// give "banish", while a trailing "-scene" gives def.
	/// </summary>
	string GetParam(string key, string def)
	{
		string value = def;
		int i = args.IndexOf(key);
        if(i >= 0 && (i + 1) < args.Count)
            value = args[i + 1];
		return value;
	}

	void SetupSaveLoad()
	{
		var scene = GetParam("-scene", "awake");

		var saveLoadTesterGo = new GameObject("SaveLoadTester", typeof(SaveLoadTester));
		saveLoadTesterGo.DontDestroyOnLoadAndSetHideFlag();
		var saveLoadTesterScript = saveLoadTesterGo.GetComponent<SaveLoadTester>();
		// float.Parse throws on text that is not a number, so a bad -delayMin stops this setup.
		saveLoadTesterScript.DelayMin = float.Parse(GetParam("-delayMin", saveLoadTesterScript.DelayMin.ToString()));
		saveLoadTesterScript.DelayMax = float.Parse(GetParam("-delayMax", saveLoadTesterScript.DelayMax.ToString()));
		saveLoadTesterScript.SaveAtTime = -1;

		// Uses the first save left after filtering by DLC availability; with none, a new scene
		// built from -scene with arguments 1 and FactionGood is started.
		List<SceneInfo> infos = SceneInfo.GetSortedSaves(true, true, false).Where(GlobalDlcManager.IsSceneAvailable).ToList();
		if(infos.Count > 0)
			StartSceneDirect(infos[0]);
		else
			StartSceneDirect(new SceneInfo(scene, 1, PlayerFaction.FactionGood));
	}

	void SetupBenchmark()
	{
		var scene = GetParam("-scene", "banish");
		var preset = GetParam("-preset", "Reference");
		var quit = args.Contains("-quit");
		var benchmarkLoad = GetParam("-benchmark-load", null);
		var buildOverwrite = GetParam("-build-id", null);
		var sceneAlias = GetParam("-scene-alias", null);

		var benchmarkerGo = new GameObject("Benchmarker", typeof(Benchmarker));
		benchmarkerGo.DontDestroyOnLoadAndSetHideFlag();
		var benchmarkerScript = benchmarkerGo.GetComponent<Benchmarker>();
		benchmarkerScript.Settings.preset = preset;
		benchmarkerScript.Settings.quitWhenDone = quit;
		benchmarkerScript.Settings.buildOverwrite = buildOverwrite;
		benchmarkerScript.Settings.sceneAlias = sceneAlias;

		// Clamp01 keeps the speed within 0..1, e.g. a configured 1.5 becomes 1.
		benchmarkerScript.Settings.GameSpeed = Mathf.Clamp01(Config.BenchmarkerServerSpeed);

		// disable vsync
		QualitySettings.vSyncCount = 0;

		SceneInfo sceneInfo;
		if (SceneInfo.GetSavegameSceneInfo(benchmarkLoad, out sceneInfo))
		{
			benchmarkerScript.Settings.scene = sceneInfo.SceneName;
			benchmarkerScript.Settings.savegame = benchmarkLoad;
			StartSceneDirect(sceneInfo);
		}
		else
		{
			benchmarkerScript.Settings.scene = scene;
			StartSceneDirect(new SceneInfo(scene, 1, PlayerFaction.FactionGood));
		}
	}

	void StartSceneDirect(SceneInfo sceneInfo)
	{
		// Does nothing when a client already exists; otherwise starts single player, asserts the
		// connection came within the wait, sets the scene on client and server, marks the local
		// player as host and loads the scene.
		if (NetworkClient.Instance == null)
		{
			UtilsClient.StartSingleplayer();
			var res = NetworkClient.Instance.WaitForConnection(10);
			Evil.Global.Assert(res, "Timeout: NetworkClient.WaitForConnection()");

			NetworkClient.Instance._EditorSetScene(sceneInfo);
			RNetworkServer.SetScene(sceneInfo, GameMode.SinglePlayer);
			NetworkClient.Instance.LocalPlayer.IsHostingPlayer = true;
			Application.LoadLevel(sceneInfo.SceneName);
		}
	}

	static internal void ShowWindow(bool dummy)
	{
	}

	static internal bool QuatetroLauncherContinueWithGame()
	{
		return true;
	}
}
