/*
 * Runs the game simulation: it boots a world from a map or a savegame, advances it in fixed
 * 1/20-second ticks paced by the clock and a speed factor, and writes savegames. BootServer
 * prepares serializers, template indices and player factions, bootstraps World, creates entities
 * and fetches the ServerMainLoop that Step ticks. Update is the per-frame entry point: it first
 * performs any save requested through DoSaveGame, then runs a tick if a requested single step is
 * pending while paused, or if the scheduled frame time has passed. Saving pauses ticking,
 * serializes every entity in two passes and then restores the previous speed. Dispose expects
 * ShutdownServer to have been called first, and calls it itself otherwise.
 */
namespace Seltalia.Server
{
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Internal;
using Seltalia.Internal.Server;
using Seltalia.Server.Scripting.Action;
using System.IO;

    public class GameLogicServer : IDisposable {

    public const int ServerFPS = 20;
    /// <summary>
    /// Fixed simulation step in seconds, 0.05 at 20 FPS. Every tick uses this value, and speed only
    /// changes how often ticks happen in real time.
    /// </summary>
    public const float ServerFrameDt = 1f / (float)ServerFPS;

    NOMServer nomServer;
    BootServerParameter bootParameters;
    ServerMainLoop mainLoop;
    /// <summary>
    /// Set at the start of BootServer even if booting then fails, and cleared by ShutdownServer.
    /// </summary>
    bool isBooted = false;
    private bool doOneStep = false;
    /// <summary>
    /// Name of a requested save. A non-empty value makes Update call PerformSave, which clears it.
    /// </summary>
    string doSaveNow;
    SavedClientData savedClientData;
    /// <summary>
    /// Simulation speed multiplier. 0 pauses ticking except for single steps requested through
    /// DoOneStep.
    /// </summary>
    float speed;
    /// <summary>
    /// Clock time, on the timestamp/1000 scale used by Update and SetSpeed, after which the next
    /// tick may run.
    /// </summary>
    float nextServerFrame;

    List<Seltalia.Shared.NetworkShared.RpcPacket> rpcList = new List<NetworkShared.RpcPacket>();

    /// <summary>
    /// True only while PerformSave runs the OnBeforeSave callbacks, so components can check it from
    /// there.
    /// </summary>
    public static bool BeforeSave;

    public GameLogicServer()
    {
      this.nomServer = new NOMServer();
      ProfilerShared.Init(ProfilerType.BootServer);
    }

    float nextSaveTime = 0f;
    const bool saveTestEnabled = false;

    /// <summary>
    /// True from DoSaveGame until PerformSave finishes, including while a save waits for a running
    /// cinematic.
    /// </summary>
    public bool IsSaving { get { return !string.IsNullOrEmpty(this.doSaveNow); } }

    public void Dispose()
    {
      // Disposing a booted server is reported, but it is still handled by shutting the server down
      // first.
      Logging.Assert(!this.isBooted, "GameLogicServer: Please be nice and ShutDown the server before you dispose me :-(");
      if (this.isBooted)
        this.ShutdownServer();

      this.nomServer.Dispose();
      this.nomServer = null;

      ProfilerShared.DeInit(ProfilerType.BootServer);
    }


    /// <summary>
    /// Returns the template block with its PrefabReference child carrying the given TemplateIndex,
    /// replacing any old value. Block operations return the updated block, so every result is
    /// reassigned. A block without PrefabReference is reported and returned unchanged.
    /// </summary>
    Block SetTemplateIndex(Block block, int index)
    {
      Block prefabReference = block.FindChild("PrefabReference");
      if (prefabReference.IsValid)
      {
        block = block.Remove("PrefabReference");
        prefabReference = prefabReference.Remove("TemplateIndex");
      }
      else
      {
        Logging.Fail("You may not call SetTemplateIndex for a template without a PrefabReference component.");
        return block;
      }

      prefabReference = prefabReference.Add("TemplateIndex", index.ToString());
      block = block.Add(prefabReference);

      return block;
    }

    /// <summary>
    /// Numbers every template that has a PrefabReference, starting at 1 and skipping the others,
    /// writes the number into the template block and sends the name-to-number list to clients. For
    /// templates A (with reference), B (without) and C (with), A gets 1, C gets 2 and B gets none.
    /// This runs before World._Bootstrap, so the blocks passed there in bootParameters already
    /// carry their indices.
    /// </summary>
    void SendClientTemplateIndicies()
    {
      ProfilerShared.Start(ProfilerType.BootServer, "SendClientTemplateIndicies()");
      int templateIndex = 0;
      List<Pair<string, int>> templateIndicies = new List<Pair<string, int>>();
      for (int i = 0; i < bootParameters.allTemplateBlocks.Count; i++)
      {
        Block templateBlock = bootParameters.allTemplateBlocks[i];
        Block prefabReference = templateBlock.FindChild("PrefabReference");
        if (!prefabReference.IsValid)
          continue;

        bootParameters.allTemplateBlocks[i] = SetTemplateIndex(bootParameters.allTemplateBlocks[i], ++templateIndex);
        Pair.Add(templateIndicies, bootParameters.allTemplateBlocks[i].Name, templateIndex);
      }

      RDungeonInitializer.SetClientPrefabIndicies(templateIndicies);
      this.nomServer.Update();
      ProfilerShared.Stop(ProfilerType.BootServer, "SendClientTemplateIndicies()");
    }

    public void BootServerMap(string mapname, string audioLanguage)
    {
      BootServerParameter param = new BootServerParameter();
      param.loadedLevelName = mapname;
      param.audioLanguage = audioLanguage;

      this.BootServer(param);
    }

    /// <summary>
    /// Reads the savegame's scene info to find the level to load. If that read fails, the failure
    /// is logged and nothing is booted.
    /// </summary>
    public void BootServerSaveGame(string filename, string audioLanguage)
    {
      SceneInfo sceneInfo;
      if (SceneInfo.GetSavegameSceneInfo(filename, out sceneInfo, false))
      {
        BootServerParameter param = new BootServerParameter();
        param.savefilename = filename;
        param.loadedLevelName = sceneInfo.SceneName;
        param.audioLanguage = audioLanguage;
        this.BootServer(param);
      }
      else
        Logging.Fail("Could not load savegame: {0}", filename);
    }

    /// <summary>
    /// Requires the network server to be in BootingStarted. On success the state moves to
    /// BootingFinished and then to WaitForClients, with the loading manager told in between. Any
    /// exception ends in BootingError instead. Either way speed is set to 0, so the world stays
    /// paused until SetSpeed is called with a non-zero value.
    /// </summary>
    public void BootServer(BootServerParameter param)
    {
      Logging.NetworkInfo(null, "GameLogicServer.BootServer: {0}", param);
      Logging.Assert(!String.IsNullOrEmpty(param.audioLanguage), "BootServer: we need an audio language but got '{0}'", param.audioLanguage);
      Config.AudioLanguage = param.audioLanguage;

      Logging.Assert(NetworkServer.Instance.ServerState == ServerState.BootingStarted, "Expected ServerState BootingStarted but is: {0}", NetworkServer.Instance.ServerState);
      RLoadingManager.OnServerBootingStarted(param.loadedLevelName, NetworkServer.Instance.ServerState);
      try
      {
        // Set before any work, so a boot that throws partway still counts as booted and gets shut
        // down.
        this.isBooted = true;
        param.InitMissing();
        this.bootParameters = param;
        ProfilerShared.Reset(ProfilerType.BootServer);

        Registry.RegisterSerializer(Seltalia.Server.Serialization.EntityTemplateSerializer.GetSerializerType);
        Registry.RegisterSerializer(Seltalia.Server.Serialization.EntitySerializer.GetSerializerType);
        Registry.RegisterSerializer(Seltalia.Server.Serialization.ComponentSerializer.GetSerializerType);

        ValidateObjectExtension.ServerValidater = ValidateObjectServer.IsValid;
        ValidateObjectExtension.IsInitialized = true;
        ProfilerShared.SendInfoAction += RProfilerClient.AddCounterItem;

        var createableComponents = ComponentCreator.CreateComponentDefaults();

        this.SendClientTemplateIndicies();

        // Players that chose a random faction get a concrete one from their available factions
        // before the world is built.
        foreach (var player in NetworkServer.Instance.AllPlayers)
        {
          if (player.Faction == PlayerFaction.Random)
          {
            player.Faction = player.AvailableFactions.RandomItem();
          }
        }

        
        TemplateInitializer templateInitializer;
        World._Bootstrap(this.bootParameters, createableComponents.Values, out templateInitializer);
        this.CreateServerEntities(templateInitializer);
        // Step does nothing until this is assigned, so a boot that fails earlier leaves the server
        // idle.
        this.mainLoop = World.Cmp<ServerMainLoop>();

        this.nomServer.Update();

        RNOMClient.ServerInitialized();
        NetworkServer.Instance.ServerState = ServerState.BootingFinished;

        RLoadingManager.OnServerBootingFinished(NetworkServer.Instance.ServerState);
        NetworkServer.Instance.ServerState = ServerState.WaitForClients;
      }
      catch (System.Exception e)
      {
        Logging.Error(e.ModifyMessage("Exception during BootServer: "));
        NetworkServer.Instance.ServerState = ServerState.BootingError;
        RLoadingManager.OnServerBootingError(NetworkServer.Instance.ServerState);
      }
      this.SetSpeed(0f);

      ProfilerShared.ManualPrintAll(ProfilerType.BootServer);
    }


    /// <summary>
    /// Maps each server template id to its EntityTemplate, then has the world create all entities
    /// using the savegame path derived from savefilename. Unknown template names are logged and
    /// skipped. A duplicate id is reported, and then Dictionary.Add throws; BootServer's catch
    /// turns that into BootingError.
    /// </summary>
    void CreateServerEntities(TemplateInitializer ti)
    {
      ProfilerShared.Start(ProfilerType.BootServer, "CreateServerEntities()");
      Dictionary<int, EntityTemplate> serverTemplates = new Dictionary<int, EntityTemplate>();

      foreach (Pair<int, string> templateId in this.bootParameters.serverTemplateNames)
      {
        Logging.Assert(templateId.First < 100000);
        EntityTemplate et = EntityFactory.Instance.GetEntityTemplate(templateId.Second);
        if (et == null)
          Logging.Error("Unknown entity template {0}? Tell Sam! (It should have been serialized and transfered to the server)", templateId);
        else
        {
          if (serverTemplates.ContainsKey(templateId.First))
            Logging.Fail("Duplicate entity template id: {0} is both {1} and {2}.\nWill crash now ...", templateId.First, templateId.Second, serverTemplates[templateId.First]);

          serverTemplates.Add(templateId.First, et);
        }
      }


      string savegamepath = Utils.GetSavegamePath(this.bootParameters.savefilename);
      ((WorldImpl)World.Instance).CreateAll(serverTemplates, ti, savegamepath);

      ProfilerShared.Stop(ProfilerType.BootServer, "CreateServerEntities()");
    }

    /// <summary>
    /// Exceptions from World._Shutdown are logged, and isBooted is cleared regardless.
    /// </summary>
    public void ShutdownServer()
    {
      Logging.NetworkInfo(null, "GameLogicServer.ShutdownServer() called...");
      Utils.DumpMemoryInfo("Memory before ShutdownServer");

      Logging.Assert(this.isBooted);

      try
      {
        World._Shutdown();
      }
      catch (System.Exception e)
      {
        Logging.Error(e);
      }
      this.isBooted = false;
      Utils.DumpMemoryInfo("Memory after ShutdownServer");
    }

    public void AddRpcPacket(NetworkShared.RpcPacket rpc)
    {
      this.rpcList.Add(rpc);
    }

    /// <summary>
    /// Speed 0 pauses ticking. For any other value the next tick is scheduled ServerFrameDt / speed
    /// seconds from now; speed 2, for example, gives 0.025 s between ticks. Clients are told of
    /// every call, even when the speed does not change.
    /// </summary>
    public void SetSpeed(float speed)
    {
      RNetworkClient.OnServerSpeedChanged(speed);
      this.speed = speed;
      if (speed != 0)
      {
        float currentFrameTime = NetworkShared.GetTimeStamp() / 1000f;
        nextServerFrame = currentFrameTime + ServerFrameDt / speed;
      }
    }

    public void DoOneStep()
    {
      this.doOneStep = true;
    }

    /// <summary>
    /// Each call runs at most one tick.
    /// </summary>
    public void Update()
    {
      {
        if (saveTestEnabled && AI.IsInitialized && AI.Time >= this.nextSaveTime)
        {
          this.nextSaveTime = AI.Time + 60;
          this.doSaveNow = "savetest";
        }

        // A pending save runs before any tick, so the saved state is the one from the end of the
        // previous tick.
        if (!string.IsNullOrEmpty(this.doSaveNow))
        {
          Utils.DumpMemoryInfo("Memory before PerformSave");
          this.PerformSave();
          Utils.DumpMemoryInfo("Memory after PerformSave");
        }

        float currentFrameTime = NetworkShared.GetTimeStamp() / 1000f;
        // While paused, DoOneStep allows exactly one tick of ServerFrameDt.
        if (speed == 0.0f)
        {
          if (this.doOneStep)
          {
            this.Step(ServerFrameDt);
            this.doOneStep = false;
          }
          //Nothing more to do
          return;
        }

        if (currentFrameTime > nextServerFrame)
        {
          float dt = ServerFrameDt / speed;
          // Schedules the next tick one interval later, but never more than two intervals behind
          // the clock, so a stall is not followed by a long burst of catch-up ticks. Example at
          // speed 1: with next at 10.0 and now at 10.5, max(10.05, 10.4) gives 10.4.
          nextServerFrame = Math.Max(nextServerFrame + dt, currentFrameTime - dt * 2);
          this.Step(ServerFrameDt);

          float doneTime = NetworkShared.GetTimeStamp() / 1000f - currentFrameTime;
          // Passes the time left in this tick's budget, which is negative if the tick overran.
          EventManager.instance.ClearInvalidCheck(ServerFrameDt - doneTime);
        }
      }
    }

    /// <summary>
    /// Exceptions from a tick are logged, so one failure does not stop later ticks.
    /// </summary>
    private void Step(float dt)
    {
      if (this.mainLoop == null)
        return;

      try
      {
        this.mainLoop.Tick(dt);
      }
      catch (System.Exception e)
      {
        Logging.Error(e);
      }
    }


    /// <summary>
    /// Builds the Header block written first in every savegame: scene metadata, timestamps,
    /// environment, game mode and settings, per-player factions and version text.
    /// </summary>
    Block GetSaveGameHeader(string savename)
    {
      Block headerBlock = Block.Empty.Named("Header");

      headerBlock = headerBlock.Add("SceneName", ServerUtils.CurrentSceneInfo.SceneName);
      headerBlock = headerBlock.Add("LocaTitle", ServerUtils.CurrentSceneInfo.MapTitle.ToString());
      headerBlock = headerBlock.Add("SaveName", savename);
      headerBlock = headerBlock.Add("MachineName", Environment.MachineName);
      headerBlock = headerBlock.Add("SaveDateUTC", DateTime.UtcNow.ToString("yyyy\"-\"MM\"-\"dd HH\":\"mm\":\"ss \"(UTC)\""));
      headerBlock = headerBlock.Add("SaveDateLocal", DateTime.Now.ToString("yyyy\"-\"MM\"-\"dd HH\":\"mm\":\"ss"));
      headerBlock = headerBlock.Add("CurrentDirectory", Environment.CurrentDirectory);
      headerBlock = headerBlock.Add("ServerFPS", ServerFPS.ToString());
      headerBlock = headerBlock.Add("FrameCount", AI.FrameCount.ToString());
      headerBlock = headerBlock.Add("GameVersion", 0.ToString());
      headerBlock = headerBlock.Add("SaveVersion", 6.ToString());
      headerBlock = headerBlock.Add("PlayerCount", ServerUtils.CurrentSceneInfo.PlayerCount.ToString());
      headerBlock = headerBlock.Add("Campaign", ServerUtils.CurrentSceneInfo.Campaign);
      headerBlock = headerBlock.Add("ForceFaction", ServerUtils.CurrentSceneInfo.ForceFaction.ToString());

      headerBlock = headerBlock.Add("EnvironmentInformation", Utils.GetEnvironmentInformation());
      headerBlock = headerBlock.Add("PlayTime", AI.Time.ToString());
      // Case-insensitive name checks mark quick and auto saves. PerformSave uses the same checks
      // to prune old saves.
      headerBlock = headerBlock.Add("IsQuicksave", Utils.EqualsIgnoreCase(savename, "quicksave").ToString());
      headerBlock = headerBlock.Add("IsAutosave", Utils.EqualsIgnoreCase(savename, "autosave").ToString());          

      headerBlock = headerBlock.Add("IntroVideo", ServerUtils.CurrentSceneInfo.IntroVideo);
      headerBlock = headerBlock.Add("ExtroVideo", ServerUtils.CurrentSceneInfo.ExtroVideo);
      headerBlock = headerBlock.Add("SavedGameMode", Factory<GameMode>.Instance.SerializeBlock(ServerUtils.CurrentGameMode, GameMode.SinglePlayer));
      headerBlock = headerBlock.Add("SavedGameSettings", Factory<GameSettings>.Instance.SerializeBlock(ServerUtils.CurrentGameSettings));
      // Four slots for owner ids 1 to 4. A slot whose PlayerStats is missing stores
      // PlayerFaction.Any.
      PlayerFaction[] savedPlayerFactions = new PlayerFaction[4];
      for(int savedPlayerFactionIndex = 0; savedPlayerFactionIndex < savedPlayerFactions.Length; savedPlayerFactionIndex++)
      {
        PlayerStats plStats = ManagerComponent<PlayerStats>.GetInstance((OwnerEn)(byte)(savedPlayerFactionIndex+1), false);
        savedPlayerFactions[savedPlayerFactionIndex] = plStats == null ? PlayerFaction.Any : plStats.CurrentFaction;
      }
      
      headerBlock = headerBlock.Add("SavedPlayerFaction", Factory<PlayerFaction[]>.Instance.SerializeBlock(savedPlayerFactions));
      
      string versionTxt = "version.txt not found :-(";
      if (File.Exists("version.txt"))
        versionTxt = File.ReadAllText("version.txt");

      headerBlock = headerBlock.Add("version.txt", versionTxt);

      // original.version.txt keeps the scene's recorded version text when the scene has one, and
      // otherwise the current version.txt.
      if (string.IsNullOrEmpty(ServerUtils.CurrentSceneInfo.VersionTxt))
        headerBlock = headerBlock.Add("original.version.txt", versionTxt);
      else
        headerBlock = headerBlock.Add("original.version.txt", ServerUtils.CurrentSceneInfo.VersionTxt);

      return headerBlock;
    }


    /// <summary>
    /// Only records the request, and Update performs it on its next call. A second request before
    /// then replaces the first name and client data.
    /// </summary>
    public void DoSaveGame(string savename, SavedClientData clientData)
    {
      this.doSaveNow = savename;
      this.savedClientData = clientData;
    }

    public void PerformSave()
    {
      // Returns without clearing doSaveNow, so the save is retried on each Update until the
      // cinematic ends.
      if(CinematicsManager.IsCinematicsRunning) return;

      Logging.Assert(!string.IsNullOrEmpty(this.doSaveNow));
      // The loading timeout applies while saving and is restored to normal in the finally block.
      NetworkServer.Instance.SetTimeout(Config.NetworkTimeoutLoading);

      RNetworkClient.OnSavingStarted();

      WorldImpl worldImpl = World.Instance as WorldImpl;
      float oldSpeed = this.speed;
      // Pauses ticking while saving. The previous speed is restored afterwards, even if the save
      // fails.
      this.SetSpeed(0);

      BeforeSave = true;
      foreach(var saveable in World.CmpList<IComponentSaveCallback>())
        saveable.OnBeforeSave();
      BeforeSave = false;

      bool success = true;
      try
      {

        // The file name is the save name plus a local _yyyyMMdd_HHmmss suffix, so repeated saves
        // under one name get separate files, while the header keeps the plain name.
        string savegameFileName = this.doSaveNow + DateTime.Now.ToString("_yyyyMMdd_HHmmss");
        Logging.Info("GameLogicServer.PerformSave: {0}", savegameFileName);

        // Sanatize the savegame name in the perform save function too
        string savefilename = Utils.GetSavegamePathSanatized(savegameFileName);

        string dir = Path.GetDirectoryName(savefilename);
        if (!Directory.Exists(dir))
          Directory.CreateDirectory(dir);

        using (
          StreamWriter fs = new StreamWriter(Utils.GetSavegameStream(savefilename, true)))
        {
          fs.Write(this.GetSaveGameHeader(this.doSaveNow).ToNamedString());
          Block block = Block.Empty;
          block = block.Add("SavedClientData", Factory<SavedClientData>.Instance.SerializeBlock(this.savedClientData));
          fs.Write(block.ToTopLevelString());

          // Invalid events and updater entries are cleared before anything is serialized.
          EventManager.instance.ClearInvalidAll(true);

          AI.Updater.ClearInvalidAll();

          var ctx = new SerializationContext();

          // The first pass has no stream, so it only feeds every entity to ctx so that
          // RefAwareness sees all references before SecondRun. The second pass then writes the
          // entities to the file. In both passes active entities are passed true and inactive ones
          // false.
          foreach (Entity entity in worldImpl.All)
          {
            Seltalia.Server.Serialization.EntitySerializer.SerializeBlockToStream(null, entity, entity.Template, ctx, true);
          }

          foreach (Entity entity in worldImpl.AllInactive)
          {
            Seltalia.Server.Serialization.EntitySerializer.SerializeBlockToStream(null, entity, entity.Template, ctx, false);
          }

          ctx.RefAwareness.SecondRun();


          foreach (Entity entity in worldImpl.All)
          {
            Seltalia.Server.Serialization.EntitySerializer.SerializeBlockToStream(fs, entity, entity.Template, ctx, true);
          }

          foreach (Entity entity in worldImpl.AllInactive)
          {
            Seltalia.Server.Serialization.EntitySerializer.SerializeBlockToStream(fs, entity, entity.Template, ctx, false);
          }
        }
      }
      catch (Exception e)
      {
        success = false;
        Logging.Error(e);
      }
      finally
      {
        // Old quick or auto saves are pruned down to Config.KeepSaveCount, even if this save
        // failed.
        if (Utils.EqualsIgnoreCase(this.doSaveNow, "quicksave") || Utils.EqualsIgnoreCase(this.doSaveNow, "autosave"))
          SceneInfo.DeleteOldSaves(Config.KeepSaveCount, Utils.EqualsIgnoreCase(this.doSaveNow, "quicksave"));

        // Clearing the request here stops Update from repeating a failed save.
        this.doSaveNow = null;
        this.SetSpeed(oldSpeed);

        RNetworkClient.OnSavingFinished(success);
        NetworkServer.Instance.SetTimeout(Config.NetworkTimeoutNormal);

        // allow IComponentSaveCallback to modify non-constant fields of the save game
        foreach (IComponentSaveCallback saveable in World.CmpList<IComponentSaveCallback>().ToArray())
          saveable.OnAfterSaveOrLoad(true);
      }
    }
  }
}
