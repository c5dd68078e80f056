/*
 * Runs an in-game graphics benchmark. It sweeps the camera over a grid of positions on each
 * terrain of the loaded level, records frame times at every position and reports them through a
 * networked controller. Update checks each frame whether a run is allowed, initializes the scene
 * when needed, then starts the Runner coroutine once. Runner walks positions through the
 * TerrainInfo cursor, reduces each batch of frames with AnalyzeSamples and sends the results.
 * Remote commands arrive at ProcessCommand. TerrainInfo reads settings and the controller through
 * the static Instance, so Awake must run before any sampling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Seltalia.Internal.Client;
using TeamUtility.IO;
using UnityEngine;


namespace Seltalia.Client {

  /// <summary>
  /// Runs a benchmark. Most of this is best effort, i.e., we assume the camera has minimal impact on
  /// GPU utilization.
  /// </summary>
  public class Benchmarker : MonoBehaviour {

    #region Commands

    /// <summary>
    /// One usage line per command, looked up by `help &lt;command&gt;`; a command with no entry
    /// gets a fallback reply instead.
    /// </summary>
    private static readonly Dictionary<Command, string> HelpStrings = new Dictionary<Command, string> {
      { Command.help, "Usage: help [command]. Displays a list of all available commands / displays help on the specified command." },
      { Command.start, "Usage: start. Starts the benchmark." },
      { Command.stop, "Usage: stop. Stops the benchmark." },
      { Command.restart, "Usage: restart. Restarts the benchmark." },
      { Command.list, "Usage: list. Get a list of all config setting names." },
      { Command.get, "Usage: get <name>. Get the value of a config setting." },
      { Command.set, "Usage: set <name> <value>. Set the value of a config setting." },
    };

    /// <summary>
    /// Members are lowercase because ProcessCommand lowercases the typed name before parsing it
    /// into this enum, and it lists these names to the user.
    /// </summary>
    public enum Command {
      help,
      stop,
      start,
      restart,
      list,
      get,
      set,
    }

    #endregion // Commands

    #region Variables

    /// <summary>
    /// Border on both sides of a terrain, so (60, 60). It can use the const declared below it
    /// because consts are compile-time values.
    /// </summary>
    private static readonly Vector2 MAP_BORDER_SIZE = new Vector2(MAP_BORDER_WIDTH, MAP_BORDER_WIDTH) * 2;

    private const float MAP_BORDER_WIDTH = 30;
    private const string PROFILER_FILE = "profiler.log";

    /// <summary>
    /// Set in Awake; TerrainInfo methods reach settings and the controller through it.
    /// </summary>
    private static Benchmarker instance;

    private IBenchmarkController controller;

    /// <summary>
    /// Set by start, restart or the loop setting. Runner checks it only between positions, so stop
    /// takes effect once the current position is finished.
    /// </summary>
    private bool isEnabled;
    private bool isSceneLoaded;
    /// <summary>
    /// Cleared on level load, on reset and after every run, so the next Update that may run calls
    /// InitScene again.
    /// </summary>
    private bool isSceneInitialized;
    /// <summary>
    /// Handle of the running Runner; null lets Update start a new one.
    /// </summary>
    private Coroutine coroutine;
    /// <summary>
    /// Positions expected for the whole run, used for progress and for the final average frame
    /// time.
    /// </summary>
    private int totalSamples;
    private int processedFrames;
    /// <summary>
    /// Seconds summed by Runner: frame gaps, sampling frames and the configured waits.
    /// </summary>
    private float totalElapsedTime;

    private TerrainInfo terrainInfo;

    [SerializeField]
    private BenchmarkSettings settings = new BenchmarkSettings();

    private StringBuilder statusBuilder = new StringBuilder();
    public static Benchmarker Instance { get { return instance; } }

    public BenchmarkSettings Settings {
      get {
        return settings;
      }
    }

    #endregion // Variables

    #region MonoBehaviour

    /// <summary>
    /// Registers the singleton, creates the networked controller and reapplies settings whenever
    /// the game reaches a win or lose screen.
    /// </summary>
    void Awake() {
      instance = this;

      controller = new NetworkedBenchmarkController();
      GameOverManagerUI.WinLose += OnWinLose;
    }

    /// <summary>
    /// Always returns true after reapplying the settings.
    /// </summary>
    bool OnWinLose() {
      settings.Reapply();
      return true;
    }

    /// <summary>
    /// Marking the scene uninitialized makes the next running Update rebuild terrain data for the
    /// new level.
    /// </summary>
    void OnLevelWasLoaded(int level) {
      isSceneLoaded = true;
      isSceneInitialized = false;

      controller.SendMessage("OnLevelWasLoaded({0})", level);
      settings.Reapply();
    }

    void OnApplicationQuit() {
      controller.Disconnect();
    }

    /// <summary>
    /// Example: with region -1, cursor at terrain 2 and 5 terrains, the label reads "Terrain: 3/5".
    /// With a fixed region it always reads "1/1".
    /// </summary>
    void OnGUI() {
      var status = (isSceneInitialized ? "Initialized" : "Initializing");
      statusBuilder = statusBuilder ?? new StringBuilder();

      statusBuilder
        .Append("Benchmark: ").Append(status).Append(". ")
        .Append("Terrain: ").Append((Settings.region < 0) ? terrainInfo.currentTerrain + 1 : 1)
          .Append("/").Append((Settings.region < 0) ? (terrainInfo.terrains == null ? 0 : terrainInfo.terrains.Length) : 1)
        .Append(", Frame: ").Append(processedFrames).Append("/").Append(totalSamples)
        .Append(", Elapsed time: ").Append(totalElapsedTime)
        ;

      GUI.Label(new Rect(0, 18, 1000, 18), statusBuilder.ToString());
      // Clearing after drawing stops text from piling up over repeated GUI passes.
      statusBuilder.Length = 0;
    }

    /// <summary>
    /// The controller is pumped and the overrides are enforced on every frame, even while idle. The
    /// benchmark steps only run once BenchmarkMayRun allows them.
    /// </summary>
    void Update() {
      controller.Update();
      EnforceSettings();

      // With loop on, the flag is forced back on every frame, so a finished run starts over once
      // Runner has cleared its coroutine handle.
      if (Settings.loop) {
        isEnabled = true;
      }

      if (!BenchmarkMayRun()) {
        return;
      }

      // The positive check keeps CollectGargabe from taking a modulo by zero.
      if (settings.forcedGCInterval > 0) {
        CollectGargabe();
      }

      if (!isSceneInitialized) {
        InitScene();
      }

      if (settings.animateEvilification) {
        AnimateEvilification();
      }

      // Only one Runner at a time; Runner nulls this handle when it finishes.
      if (coroutine == null) {
        coroutine = StartCoroutine(Runner());
      }
    }

    /// <summary>
    /// Reapplied every frame so cinematics, camera auto focus and input settings cannot change
    /// during measurement.
    /// </summary>
    void EnforceSettings() {
      CinematicManagerClient.Debug_CancelAllCinematics = true;
      GodsCamera.Debug_DisableAutoFocus = true;
      // We are only interested in recording graphics. Even if an invalid joystick is configured at startup, this will make sure everything works.
      InputAdapter.inputDevice = InputDevice.Joystick;
    }

    #endregion // MonoBehaviour

    /// <summary>
    /// Used both before a fresh binary log is set up and before the finished log is read.
    /// </summary>
    void StopProfiling() {
      Profiler.enabled = false;
      Profiler.enableBinaryLog = false;
      Profiler.logFile = string.Empty;
    }

    /// <summary>
    /// Waits the start delay, optionally prepares a binary profiler log, then samples each cursor
    /// position until MoveNext runs out or the benchmark is disabled. After that it ships profiler
    /// data, reports totals and resets.
    /// </summary>
    IEnumerator Runner() {
      yield return new WaitForSeconds(Settings.waitBeforeStart * Settings.GameSpeed);

      // The profiler is enabled for one frame and disabled for another before the old log files
      // are deleted. Any IO error is swallowed, and the run goes on, possibly without a binary
      // log.
      if (Settings.useProfiler && Profiler.supported) {
        StopProfiling();

        Profiler.enabled = true;
        yield return new WaitForEndOfFrame();
        Profiler.enabled = false;
        yield return new WaitForEndOfFrame();

        try {
          File.Delete(PROFILER_FILE);
          File.Delete(PROFILER_FILE + ".data");

          Profiler.logFile = PROFILER_FILE;
          Profiler.enableBinaryLog = true;
        } catch {
          // ignore
        }
      }

      controller.SendMessage("Start Frames {0} Settings {1}", totalSamples, Settings);
      controller.SendBenchmark(Application.loadedLevelName, totalSamples);
      controller.SendTerrains(Application.loadedLevelName, EvilTerrain.EvilTerrains);

      // -1 matches no terrain index, so the first sample always sets a baseline.
      var currentTerrain = -1;
      var baselineMedianFPS = 0f;
      // One buffer reused for every position; AnalyzeSamples sorts it in place, which does no harm
      // because it is refilled before each use.
      var samples = new float[Settings.samplesPerLocation];

      // The loop goes on while enabled and MoveNext finds another position; because of &&, a stop
      // leaves the cursor untouched.
      do {
        yield return new WaitForEndOfFrame();
        totalElapsedTime += Time.unscaledDeltaTime;

        var terrainPos = terrainInfo.CurrentTerrain.TerrainPosition;
        var cameraPosition = terrainInfo.CurrentPosition().ToVector3Ground();
        // Offset from the terrain origin, reported with each sample and with screenshots.
        var relativePos = cameraPosition - terrainPos.ToVector3(cameraPosition.y);

        GodsCamera.instance.MoveCameraTo(cameraPosition);
        yield return new WaitForSeconds(Settings.waitBeforeSample * Settings.GameSpeed);
        // The unscaled configured wait is added here, not the GameSpeed-scaled one.
        totalElapsedTime += Settings.waitBeforeSample;

        float sum = 0;

        // Each iteration waits for one rendered frame and stores its unscaled delta.
        for (int i = 0; i < samples.Length; i++) {
          yield return new WaitForEndOfFrame();
          float frameTime = Time.unscaledDeltaTime;
          sum += frameTime;
          samples[i] = frameTime;
        }

        float min, max, average, median, smoothMedian;
        AnalyzeSamples(samples, out min, out max, out average, out median, out smoothMedian);

        // Pre-increment, so the first position reports 1/totalSamples.
        controller.SendProgress(++processedFrames / (float)totalSamples);
        controller.SendSample(terrainInfo.CurrentTerrainIndex, relativePos.x, relativePos.z, min, max, average, median, smoothMedian);

        // The first sample of each terrain index sets the baseline FPS. CurrentTerrainIndex grows
        // when an outside terrain switches to its evil layer halfway, so each layer gets its own
        // baseline. Example: baseline 60 FPS, threshold 5, smoothed median 0.0185 s gives 54 FPS,
        // which is below 55, so a screenshot is sent when makeScreenshots is on.
        if (currentTerrain != terrainInfo.CurrentTerrainIndex) {
          currentTerrain = terrainInfo.CurrentTerrainIndex;
          baselineMedianFPS = 1f / smoothMedian;
        } else {
          float medianFPS = 1f / smoothMedian;
          var isUnderperforming = medianFPS < baselineMedianFPS - Settings.framerateDeltaThreshold;
          if (isUnderperforming && settings.makeScreenshots) {
            controller.SendScreenshot(Application.loadedLevelName, terrainInfo.CurrentTerrainIndex, relativePos.x, relativePos.z,
              GodsCamera.instance.MakeScreenShot(1280, 720)
            );
          }
        }

        // Enables the profiler for a frame and records an empty named sample, which marks this
        // position in the log.
        if (Settings.useProfiler && Profiler.supported) {
          Profiler.enabled = true;
          yield return new WaitForEndOfFrame();
          Profiler.BeginSample("BENCHMARKER SAMPLE #" + processedFrames + ": Terrain #" + terrainInfo.CurrentTerrain + " @ " + relativePos.ToString());
          Profiler.EndSample();
          Profiler.enabled = false;
          yield return new WaitForEndOfFrame();
        }

        totalElapsedTime += sum;
      } while (isEnabled && terrainInfo.MoveNext());

      // Captures two more profiled frames, stops profiling and waits a second before reading the
      // log and its .data companion. Read errors are logged, not thrown.
      if (Settings.useProfiler && Profiler.supported) {
        Profiler.enabled = true;
        yield return new WaitForEndOfFrame();

        yield return new WaitForEndOfFrame();

        StopProfiling();

        yield return new WaitForEndOfFrame();

        yield return new WaitForSeconds(1f);

        try {
          var log = File.ReadAllBytes(PROFILER_FILE);
          var logData = File.ReadAllBytes(PROFILER_FILE + ".data");
          if (log!=null && logData!=null) {
            controller.SendProfilerData(log, logData);
          } else {
            Logging.Warn("No profiler data found for sending!");
          }
        } catch (Exception ex) {
          Logging.Error(ex);
        }
      }

      // The average divides total elapsed time, waits included, by the sample count.
      controller.SendProgress(1);
      controller.SendMessage("Finished: Total time {0}, Average frametime {1}", totalElapsedTime, totalElapsedTime / totalSamples);

      // ResetBenchmark also clears the init flag, so with loop on the next Update initializes the
      // scene again.
      ResetBenchmark();
      isEnabled = false;
      coroutine = null;

      if (Settings.quitWhenDone) {
        Application.Quit();
      }
    }

    /// <summary>
    /// Sorts the samples in place, then reads min and max from the ends. Example with 10 samples:
    /// count 9 (odd), median index 4, window from index 1 up to 7 exclusive, so smoothMedian
    /// averages indices 1 to 6. With 11 samples: count 10, median index 5, and indices 2 to 6 are
    /// averaged. The average uses every sample.
    /// </summary>
    void AnalyzeSamples(float[] samples, out float min, out float max, out float average, out float median, out float smoothMedian) {
      var count = Mathf.Max(1, samples.Length - 1);
      Array.Sort(samples);
      min = samples[0];
      max = samples[samples.Length - 1];

      var sampleCountOdd = count % 2 == 1;
      var halfSampleIdx = count / 2;
      median = samples[halfSampleIdx];

      const int surroundingSampleCount = 3;
      int firstSample = Mathf.Max(0, halfSampleIdx - surroundingSampleCount);
      // On an even count the window is cut by one more, which keeps it roughly centred on the
      // median index.
      int lastSample = Mathf.Min(count - 1, halfSampleIdx + surroundingSampleCount + (sampleCountOdd ? 0 : -1));

      float medianSum = 0;
      for (int i = firstSample; i < lastSample; i++) {
        medianSum += samples[i];
      }
      smoothMedian = medianSum / (lastSample - firstSample);

      float sum = 0;
      for (int i = 0; i < samples.Length; i++) {
        sum += samples[i];
      }
      average = sum / samples.Length;
    }

    /// <summary>
    /// Stops the run and forces reinitialization, but leaves isEnabled as it is; restart sets it
    /// afterwards.
    /// </summary>
    public void Reset() {
      isSceneInitialized = false;
      StopAllCoroutines();
      coroutine = null;
    }

    /// <summary>
    /// Order matters: terrains must be filled before ResetBenchmark initializes the cursor on them,
    /// and ComputeTotalSampleCount returns that cursor's count in single-region mode.
    /// ResetBenchmark clears the init flag, so it is set only at the end.
    /// </summary>
    void InitScene() {
      controller.SendMessage("InitScene {0}", Settings);

      FowUncoverAll();

      terrainInfo.terrains = EvilTerrain.EvilTerrains.ToArray();
      ResetBenchmark();
      totalSamples = terrainInfo.ComputeTotalSampleCount();
      isSceneInitialized = true;
    }

    /// <summary>
    /// A negative region sweeps all terrains from 0; otherwise the cursor starts at the chosen
    /// region index.
    /// </summary>
    void ResetBenchmark() {
      settings.Reapply();

      terrainInfo.currentTerrain = Settings.region < 0 ? 0 : Settings.region;
      terrainInfo.outsideTerrains = 0;
      terrainInfo.InitializeTerrainInfo();
      isSceneInitialized = false;

      processedFrames = 0;
      totalElapsedTime = 0;

      StopAllCoroutines();
      coroutine = null;
    }

    void CollectGargabe() {
      // Example: with interval 30, a collection runs on frames 30, 60, 90 and so on.
      if (Time.frameCount % settings.forcedGCInterval == 0) {
        GC.Collect();
        controller.SendMessage("GC Forced");
      }
    }

    /// <summary>
    /// Once a sector stops animating, its previous and current types are swapped, which keeps
    /// sectors flipping between layers for as long as the setting is on.
    /// </summary>
    void AnimateEvilification() {
      // Do switching of evilification
      foreach (var terrainSectors in Globals.AllTerrainSectors) {
        var count = terrainSectors.Count;
        for (int i = 0; i < count; i++) {
          var sector = terrainSectors[i];

          // Access 'animation state' directly
          var clientSector = (IEvilificationDebugging)sector;
          if (!sector.IsAnimating) {
            // Started animating, apply previous and new as poison
            var prev = sector.PreviousType;
            // When both types are equal there is nothing to swap: both Good becomes Evil, and any
            // other type becomes Good.
            if (prev == sector.CurrentType) {
              prev = (sector.PreviousType != OutsideTerrain.PaintLayer.Good) ? OutsideTerrain.PaintLayer.Good : OutsideTerrain.PaintLayer.Evil;
            }
            clientSector.SetPreviousType(sector.CurrentType);
            clientSector.SetCurrentType(prev);
            sector.ResetUpdateState();
          }
        }
      }
    }

    /// <summary>
    /// A run needs all of these: enabled, no cinematic, no UI fade in progress and the game server
    /// started.
    /// </summary>
    bool BenchmarkMayRun() {
      if (!isEnabled) {
        return false;
      }

      if (CinematicManagerClient.IsCinematicModeEnabled()) {
        return false;
      }

      if (AnyUIFadeActive()) {
        return false;
      }

      if (!LoadingManager.HasGameServerStarted) {
        return false;
      }

      return true;
    }

    bool AnyUIFadeActive() {
      for(int i=0; i<UIFade.All.Count; i++) {
        var uiFade = UIFade.All[i];
        if (uiFade.doFade) {
          return true;
        }
      }
      return false;
    }

    void CancelUIFades() {
      for(int i=0; i<UIFade.All.Count; i++) {
        var uiFade = UIFade.All[i];
        uiFade.CancelFade();
      }
    }

    void FowUncoverAll() {
      // GameObject.Find returns only active objects, so deactivating each hit lets the next call
      // find another, until none remain.
      for (var g = GameObject.Find("Terrain Fow"); g != null; g = GameObject.Find("Terrain Fow")) {
        g.SetActive(false);
      }

      foreach (var terrain in EvilTerrain.EvilTerrains) {
        // A dungeon fog is used if present, otherwise an outside fog; `if (fow)` relies on Unity's
        // object-to-bool check.
        var fow = terrain.GetComponent<FogOfWarDungeon>() as FogOfWar ?? terrain.GetComponent<FogOfWarOutside>();
        if (fow) {
          fow.UncoverAll();

          var outside = fow as FogOfWarOutside;
          if (outside != null) {
            outside.Cheat_NeverDeUncover = true;
          }
        }
      }
    }

    /// <summary>
    /// Handles one remote command and answers through the controller; "k" acknowledges start, stop
    /// and successful set.
    /// </summary>
    public void ProcessCommand(Command command, params string[] args) {
      switch (command) {
        case Command.help: {
            if (args.Length == 1) {
              var argCmd = args[0].ToLowerInvariant();
              Command cmd;
              // A name that does not parse is mapped to the closest command name, so a typo still
              // gets help.
              if (!Enum<Command>.TryParse(argCmd, out cmd)) {
                cmd = (Enum<Command>.Parse(argCmd.FuzzyBestMatch(Enum<Command>.GetValues().Select(Enum<Command>.ToString))));
              }

              string helpString;
              if (HelpStrings.TryGetValue(cmd, out helpString)) {
                controller.SendMessage(helpString);
              } else {
                controller.SendMessage("Can't help you there.");
              }
            } else {
              controller.SendMessage("Available commands:");
              foreach (var name in Enum<Command>.GetValues().Select(Enum<Command>.ToString)) {
                controller.SendMessage(name);
              }
              controller.SendMessage("Use `help <command>` for details.");
            }
            break;
          }
        case Command.start: {
            isEnabled = true;
            controller.SendMessage("k");
            break;
          }
        case Command.stop: {
            isEnabled = false;
            controller.SendMessage("k");
            break;
          }
        case Command.restart: {
            // Reset stops the current Runner and forces reinitialization before the run is enabled
            // again.
            Reset();
            isEnabled = true;
            controller.SendMessage("Starting over.");
            break;
          }
        case Command.list: {
            foreach (var name in BenchmarkSettings.AllFieldsAndProperties) {
              controller.SendMessage(name);
            }
          }
          break;
        case Command.get: {
            if (args.Length != 1) {
              controller.SendMessage("Invalid argument count. See `help get`.");
              break;
            }
            string name = args[0];
            string value = string.Empty;

            // Unknown names are resolved by fuzzy match, but the reply echoes the name as typed.
            if (BenchmarkSettings.HasFieldOrProperty(name)) {
              value = Settings.Get(name);
            } else {
              // fuzzy
              value = Settings.Get(name.FuzzyBestMatch(BenchmarkSettings.AllFieldsAndProperties));
            }
            controller.SendMessage("{0}={1}", name, value);
          }
          break;
        case Command.set: {
            if (args.Length != 2) {
              controller.SendMessage("Invalid argument count. See `help set`.");
              break;
            }
            var name = args[0];
            var value = args[1];

            // When Set fails, the reply tells an existing name with a bad value apart from an
            // unknown name, and suggests the closest name for the latter.
            if (Settings.Set(name, value)) {
              controller.SendMessage("k");
            } else {
              if (BenchmarkSettings.HasFieldOrProperty(name)) {
                controller.SendMessage("Failed setting new value.");
              } else {
                var bestMatch = name.FuzzyBestMatch(BenchmarkSettings.AllFieldsAndProperties);
                controller.SendMessage("No such setting. Did you mean '{0}'?", bestMatch);
              }
            }

          }
          break;
      }
    }

    #region Inner classes

    /// <summary>
    /// Position cursor over the terrains. It is a mutable struct stored in a field, so its methods
    /// change the field in place; working on a local copy would lose progress.
    /// </summary>
    struct TerrainInfo {
      private static readonly float InsideTerrainRotation = GodsCamera.SettingsInside.YawBase;
      /// <summary>
      /// Example: a rotation of π/4 rad gives sin + cos ≈ 1.414, so the scale is ≈ 0.707.
      /// </summary>
      private static readonly float InsideTerrainScale = 1 / (Mathf.Sin(InsideTerrainRotation) + Mathf.Cos(InsideTerrainRotation));

      private static readonly Pos OutsideX = new Pos(1, 0);
      private static readonly Pos OutsideZ = new Pos(0, 1);
      private static readonly Pos InsideX = new Pos(1, 0).RotateRad(-InsideTerrainRotation);
      private static readonly Pos InsideZ = new Pos(0, -1).RotateRad(-InsideTerrainRotation);

      public EvilTerrain[] terrains;
      public int currentTerrain;
      /// <summary>
      /// Counts outside terrains whose halfway layer switch has already happened.
      /// </summary>
      public int outsideTerrains;

      public int stepsX;
      public int stepsZ;
      public int currentTotalSamples;
      public int currentSample;

      public EvilTerrain CurrentTerrain {
        // Null when the index is out of range.
        get { return currentTerrain < 0 || currentTerrain >= terrains.Length ? null : terrains[currentTerrain]; }
      }

      /// <summary>
      /// Example for terrains [Outside, Inside]: the outside good half has index 0, its evil half
      /// 1, and the inside terrain 2.
      /// </summary>
      public int CurrentTerrainIndex {
        get {
          return currentTerrain + outsideTerrains;
        }

      }

      /// <summary>
      /// Outside terrains get twice the positions because the grid is sampled once per paint layer.
      /// </summary>
      public void InitializeTerrainInfo() {
        ComputeTerrainSteps(terrains[currentTerrain], out stepsX, out stepsZ);
        currentTotalSamples = stepsX * stepsZ * (!(terrains[currentTerrain] is OutsideTerrain) ? 1 : 2);
        currentSample = 0;
      }

      /// <summary>
      /// The modulo makes an outside terrain's second half repeat the same grid. Example with
      /// stepsX 3 and stepsZ 2: sample 7 gives step 1, so stepX 1 and stepZ 0, and the result is
      /// base + axisX·(cameraStepSize + 30) + axisZ·30.
      /// </summary>
      public Pos CurrentPosition() {
        var terrainSteps = stepsX * stepsZ;
        var stepIdx = currentSample % terrainSteps;
        var stepX = stepIdx % stepsX;
        var stepZ = stepIdx / stepsX;

        var posBase = new Pos();
        var posX = new Pos();
        var posZ = new Pos();

        var terrain = CurrentTerrain;
        if (terrain is OutsideTerrain) {
          posBase = terrain.TerrainPosition;
          posX = OutsideX;
          posZ = OutsideZ;
        } else {
          var terrainSize = terrain.TerrainSize;
          var terrainSizeScalded = terrainSize * InsideTerrainScale;
          var yOffset = Mathf.Cos(InsideTerrainRotation) * terrainSizeScalded.Z;
          // Inside terrains start from an origin shifted along the second axis by the scaled
          // depth, because their axes are rotated.
          posBase = terrain.TerrainPosition + new Pos(0, yOffset);
          posX = InsideX;
          posZ = InsideZ;
        }

        var borderedX = posX * (stepX * Benchmarker.Instance.Settings.cameraStepSize + MAP_BORDER_WIDTH);
        var borderedZ = posZ * (stepZ * Benchmarker.Instance.Settings.cameraStepSize + MAP_BORDER_WIDTH);
        var bordered = borderedX + borderedZ;

        return posBase + bordered;
      }

      /// <summary>
      /// Advances one position. It switches an outside terrain to the evil layer halfway through
      /// and moves on to the next usable terrain when the current one is done. It returns false at
      /// the end, or after one terrain when a region is fixed.
      /// </summary>
      public bool MoveNext() {
        currentSample++;

        // When currently sampling an OutsideTerrain and we're halfway through -> switch inwards
        if (CurrentTerrain is OutsideTerrain && currentSample == currentTotalSamples / 2) {
          outsideTerrains += 1;
          SwithToLayer(OutsideTerrain.PaintLayer.Evil);
        }

        if (currentSample < currentTotalSamples) {
          return true;
        }

        ++currentTerrain;
        if (Benchmarker.Instance.Settings.region >= 0 || (currentTerrain >= terrains.Length)) {
          return false;
        }

        if (CurrentTerrain is OutsideTerrain) {
          SwithToLayer(OutsideTerrain.PaintLayer.Good);
        }

        // Skip terrain if it is too small
        if (!ShouldDoTerrain(CurrentTerrain)) {
          Benchmarker.Instance.controller.SendMessage("Skipping terrain {0} ({1}) because it's too small.", currentTerrain, CurrentTerrain.name);
          // The sample counter is still past the previous terrain's total, so the recursive call
          // goes straight on to the following terrain.
          return MoveNext();
        }

        Benchmarker.Instance.controller.SendMessage("Changing to terrain {0} ({1}).", currentTerrain, CurrentTerrain.name);
        InitializeTerrainInfo();

        return true;
      }

      /// <summary>
      /// A terrain is sampled only when both sides are at least the border width and it yields at
      /// least one step in each direction.
      /// </summary>
      bool ShouldDoTerrain(EvilTerrain terrain) {
        var terrainSize = terrain.TerrainSize;
        if (terrainSize.X < MAP_BORDER_WIDTH || terrain.TerrainSize.Z < MAP_BORDER_WIDTH) {
          return false;
        }
        int stepsX;
        int stepsZ;
        ComputeTerrainSteps(terrain, out stepsX, out stepsZ);
        if (stepsX <= 0 || stepsZ <= 0) {
          return false;
        }
        return true;
      }

      /// <summary>
      /// Sums positions over all usable terrains, doubling outside ones, to match what MoveNext
      /// visits.
      /// </summary>
      public int ComputeTotalSampleCount() {
        if (Benchmarker.Instance.Settings.region >= 0) {
          return currentTotalSamples;
        }

        var count = 0;
        for (int i = 0; i < terrains.Length; i++) {
          var terrain = terrains[i];
          if (!ShouldDoTerrain(terrain)) {
            continue;
          }

          int stepsX;
          int stepsZ;
          ComputeTerrainSteps(terrain, out stepsX, out stepsZ);
          count += stepsX * stepsZ * (!(terrain is OutsideTerrain) ? 1 : 2);
        }
        return count;
      }

      /// <summary>
      /// Example: a 200×150 outside terrain with step size 20 gives (140/20, 90/20) = (7, 4.5),
      /// rounded up to 7 by 5 steps. Inside sizes are scaled down first.
      /// </summary>
      static void ComputeTerrainSteps(EvilTerrain terrain, out int stepsX, out int stepsZ) {
        var terrainSize = terrain.TerrainSize.ToVector2();
        if (terrain is InsideTerrain) {
          terrainSize.x *= InsideTerrainScale;
          terrainSize.y *= InsideTerrainScale;
        }

        var rawSteps = (terrainSize - MAP_BORDER_SIZE) / Benchmarker.Instance.Settings.cameraStepSize;
        stepsX = MathEx.CeilToInt(rawSteps.x);
        stepsZ = MathEx.CeilToInt(rawSteps.y);
      }

      void SwithToLayer(OutsideTerrain.PaintLayer layer) {
        // Evil and good must always be mutually exclusive -- layers and counts may be out of sync
        // when one of the lighting tools gets bypassed...
        OutsideTerrain.PaintLayer src = layer, dst = (layer != OutsideTerrain.PaintLayer.Evil) ? OutsideTerrain.PaintLayer.Evil : OutsideTerrain.PaintLayer.Good;

        foreach (var terrainSectors in Globals.AllTerrainSectors) {
          var count = terrainSectors.Count;
          for(int i=0; i<count; i++) {
            var sector = terrainSectors[i];

            sector.SetVisualState(dst, src, 1);
          }
        }
      }
    }

    #endregion // Inner classes
  }
}
