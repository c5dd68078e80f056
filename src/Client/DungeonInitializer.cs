/*
 * Boots a map and links it to the server. While playing, enabling it opens a singleplayer
 * connection if none exists, starts the server from the scene's templates (or from exported maps),
 * and hides scene objects until the server reports their entities. A static single instance also
 * answers IServerAccess queries through TemplateManager. For each entity the server reports,
 * OnServerComponentCreated finds or builds the matching GameObject through
 * FindUninitializedClientPrefab, which shares the static upcomingParentEntities map across calls,
 * and InitClientPrefab registers that object with NOMClient. Every update re-checks whether async
 * work runs in synchronous debug mode, and editor helpers export template blocks to files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using Seltalia.Internal.Client;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEditor;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Seltalia.Client
{
	/// <summary>
	/// Engine-side logic part of a initializer component added to every multiplayer map.
	/// Simulates the client logging in to the server, spawning entities.
	/// </summary>
	[ExecuteInEditMode]
	public class DungeonInitializer : EvilBehaviour, IServerAccess, IEvilUpdate, IUpdateAlwaysEditor
	{
		/// <summary>
		/// Passed into the SceneInfo that CreatePlayInEditorStuff builds for singleplayer;
		/// _EditorSetForceFaction overwrites it.
		/// </summary>
		[SerializeField]
		private PlayerFaction forceFaction;
		[Description("All templates to-be-instantiated in this map when it starts.")]
		[SerializeField]
		private List<Template> allSceneTemplates = new List<Template>();
		/// <summary>
		/// Forces sync mode in UpdateAsync; EvilAwake clears it when no frame has been rendered
		/// yet.
		/// </summary>
		public bool debugForceSync;

		/// <summary>
		/// Set in OnEvilEnable and cleared in OnEvilDisable, with asserts requiring at most one at
		/// a time; static helpers treat null as "no map loaded".
		/// </summary>
		private static DungeonInitializer instance;
		/// <summary>
		/// Lets EvilDestroy tell quitting the application apart from merely unloading the map.
		/// </summary>
		private bool isApplicationQuit;
		/// <summary>
		/// Whether BeginSampleUnity/EndSampleUnity are subscribed to ProfilerAsync, so each handler
		/// is added or removed once per change.
		/// </summary>
		private bool asyncProfilingWithUnityRegistered;

		[HideInInspector]
		[SerializeField]
		public int maxServerId = -1;
		public bool SyncBootServer = true;

		void IEvilUpdate.EvilUpdate()
		{
			// In edit mode this does nothing; in play mode it forwards to UpdateAlways, which
			// ignores updateView.
			if (!Application.isPlaying)
				return;

			var updateView = true;
			UpdateAlways(ref updateView);
		}

		public void _EditorSetForceFaction(PlayerFaction faction)
		{
			forceFaction = faction;
		}

		public List<Template> AllSceneTemplates
		{
			get { return allSceneTemplates; }
		}

		public static IServerAccess ServerAccessToTemplates
		{
			// Falls back to a fresh DummyServerAccess, so callers never get null when no map is
			// loaded.
			get { return (IServerAccess)instance ?? new DummyServerAccess(); }
		}

		public IEntityAccess Get(int entityId)
		{
			return TemplateManager.FindTemplate(entityId);
		}

		public IEntityAccess Get(IPropertyAccess property)
		{
			var entityId = ServerAccess.ParseEntityId(property);
			// An id of 0 from ParseEntityId counts as "no entity" and returns null without a
			// lookup.
			return entityId != 0 ? TemplateManager.FindTemplate(entityId) : null;
		}

		public IEnumerable<IEntityAccess> All
		{
			get
			{
				return TemplateManager._EditorAllReferences().Where(t => t != null).Cast<IEntityAccess>();
			}
		}

		/// <summary>
		/// Entity id to GameObject built for an entity whose network object did not exist yet.
		/// FindUninitializedClientPrefab fills it while walking child chains and removes an entry
		/// when that entity's creation arrives. Being static, it outlives the instance.
		/// </summary>
		private static Dictionary<int, GameObject> upcomingParentEntities = new Dictionary<int, GameObject>();

		public IEntityAccess BeginCreate(string entityTemplate)
		{
			// Unknown names give null; scene templates are refused by the assert, and the runtime
			// copy is usable at once since EndCreate does nothing.
			var template = Template.Find(entityTemplate);
			if (template == null)
			{
				return null;
			}
			Assert(!template.IsSceneTemplate, "Cannot create another instance of a scene template");
			var newTemplate = TemplateManager.AddTemplate(template, null);
			return newTemplate;
		}

		public void EndCreate(IEntityAccess entity)
		{
			// nothing
		}

		public static bool HasInstance()
		{
			return instance != null;
		}

		protected override void EvilAwake()
		{
			base.EvilAwake();
			// Discards a serialized debugForceSync value when the component wakes before the first
			// rendered frame.
			if (Time.renderedFrameCount < 1)
				debugForceSync = false;
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			// Order matters: BootServer reads NetworkClient.Instance.LocalPlayer, which
			// CreatePlayInEditorStuff creates when missing, so the connection step must come
			// first.
			Assert(instance == null);
			instance = this;
			OwnerClient.Reset();
			TemplateManager.RegisterDungeonInitializer(this);
			UpdateAlwaysCaller.Register(this, UpdateAlwaysPriority.Early);
			foreach (var sceneTemplate in AllSceneTemplates)
			{
				TemplateManager.AddScanMovedClientObjects(sceneTemplate);
				// Only in edit mode; in play mode DisableMapObjects registers player objects
				// instead.
				if (!Application.isPlaying && sceneTemplate.ClientPrefab != null && sceneTemplate.ClientPrefab.GetComponent<PlayerStatsClient>() != null)
					OwnerClient._RegisterPlayerGameObject(sceneTemplate.Owner, sceneTemplate.ClientPrefab);
			}

			if (Application.isPlaying)
			{
				CreatePlayInEditorStuff();
				BootServer();
				new NOMClient();
				// Called once now so the sync mode and profiler hooks are set before the first
				// update.
				UpdateAsync();
			}

			// Runs after booting, attaching a client prefab to every scene template that still has
			// none.
			foreach (var entityCandidate in AllSceneTemplates)
			{
				if (entityCandidate.ClientPrefab == null)
					TemplateManager.AttachClientPrefabIfNecessary(entityCandidate);
			}
			Globals.DepInitializer.RaiseDepEvent(DepInitializer.DepEvent.DungeonInitializer);
		}

		protected override void OnEvilDisable()
		{
			// The finally keeps base.OnEvilDisable running even if a step above throws.
			try
			{
				Assert(instance == this);
				instance = null;
				TemplateManager.UnRegisterDungeonInitializer(this);
				UpdateAlwaysCaller.UnRegister(this);
			}
			finally
			{
				base.OnEvilDisable();
			}
		}

		private void OnApplicationQuit()
		{
			isApplicationQuit = true;
			// Set before destruction, so EvilDestroy can see it.
			UtilsClient.StopServer();
		}

		protected override void EvilDestroy()
		{
			if (Application.isPlaying)
			{
				LoggingBase<UnityEngine.Object>.Debug("Unloading map {0}; isApplicationQuit: {1}", UtilsClient.CurrentSceneInfo.SceneName, isApplicationQuit);

				// Removes the runtime objects container and every EntityReference;
				// FindObjectsOfTypeAll also returns inactive ones.
				if (gameObject.activeInHierarchy)
				{
					GameObject currentMap = GameObject.Find("/" + GameObjectUtil.GetContainerName(GameObjectContainers.RuntimeObjects));
					if (currentMap != null)
						DestroyImmediate(currentMap);

					var refs = Resources.FindObjectsOfTypeAll<EntityReference>();
					foreach (EntityReference entityRef in refs)
					{
						DestroyImmediate(entityRef);
					}
				}

				if (NOMClient.Instance != null)
				{
					NOMClient.Instance.Dispose();
				}

				foreach (var sceneTemplate in AllSceneTemplates)
				{
					DestroyImmediate(sceneTemplate);
				}

				// Network and chat are torn down only on quit, so they survive a map change.
				if (isApplicationQuit)
				{
					UtilsClient.CleanupNetwork();
					ChatManager.DeInit();
				}
			}

			base.EvilDestroy();
		}

		public void ExportSceneTemplates(string outputPath, string sceneName)
		{
			// FindAssets matches by search text, so "Cave" can also return "CaveBoss"; the exact
			// filename filter keeps only "Cave", and the assert demands exactly one match.
			var allSceneFiles = AssetDatabase.FindAssets(sceneName + " t:scene").Select(guid => AssetDatabase.GUIDToAssetPath(guid));
			var matchingFiles = allSceneFiles.Where(p => Path.GetFileNameWithoutExtension(p).EqualsIgnoreCase(sceneName));
			Assert(this, matchingFiles.Count() == 1, "There is not exactly one scene called '{0}', we found: '{1}'", sceneName, matchingFiles.ToStringSeparator("', '"));

			DateTime timeStart = DateTime.UtcNow;

			if (!Directory.Exists(outputPath))
			{
				Directory.CreateDirectory(outputPath);
			}

			// open file
			var outputFile = Path.Combine(outputPath, sceneName + ".map");
			using (var writer = new StreamWriter(outputFile))
			{
				// A fixed "\n" keeps the file identical across platforms.
				writer.NewLine = "\n";
				string worldTemplateName = AllSceneTemplates.First().ToString();
				var templateNames = GetServerTemplateNames(AllSceneTemplates);
				// true limits blocks to scene templates, unlike BootServer, which sends every
				// loaded template.
				var allBlocks = GenerateAllTemplateBlocks(true);

				// write map block
				writer.WriteLine("WorldTemplateName = {0}", worldTemplateName);

				// File layout: a WorldTemplateName line, a named ServerTemplateNames block, then
				// all template blocks wrapped in an AllTemplateBlocks brace pair.
				Block namesBlock = Block.SerializeBlock(templateNames).Named("ServerTemplateNames");
				namesBlock.WriteNamedString(writer);

				writer.WriteLine("AllTemplateBlocks");
				writer.WriteLine("{");

				foreach (Block block in allBlocks)
				{
					block.WriteNamedString(writer, true);
				}

				writer.WriteLine("}");
			}

			Info("Exported scene template blocks: [{0}] in {1:0.00}s", sceneName, (DateTime.UtcNow - timeStart).TotalSeconds);
		}

		public static void ExportNonSceneTemplates(string outputPath)
		{
			DateTime timeStart = DateTime.UtcNow;

			using (var writer = new StreamWriter(outputPath))
			{
				writer.NewLine = "\n";
				foreach (var kvp in Template.All)
				{
					// Null entries and scene templates are skipped; the remaining blocks are
					// written back to back with no wrapper.
					if (kvp.Value == null || kvp.Value.IsSceneTemplate)
						continue;

					Block currentBlock = kvp.Value.GenerateBlock();
					currentBlock.WriteNamedString(writer);
				}
			}

			Info("Exported non-scene template blocks in {0:0.00}s", (DateTime.UtcNow - timeStart).TotalSeconds);
		}

		[ContextMenu("Export Map")]
		public void ExportMapContextMenu()
		{
			// The scene name is the current scene's file name without extension; non-scene
			// templates go to the relative path "templates.block".
			ExportSceneTemplates(Utils.GetMapPath(), Path.GetFileNameWithoutExtension(EditorApplication.currentScene));
			ExportNonSceneTemplates("templates.block");
		}

		private void CreatePlayInEditorStuff()
		{
			// Adds a MasterAudio prefab from a fixed asset path only when the scene has none.
			if (FindObjectOfType<MasterAudio>() == null)
			{
				var original =  AssetDatabase.LoadAssetAtPath("Assets/Prefabs/MasterAudio.prefab", typeof(GameObject));

				var newObject = (GameObject)PrefabUtility.InstantiatePrefab(original);
			}

			// Since we can only raise events in the client Game loop, we need a network connection
			if (NetworkClient.Instance == null)
			{
				// Starts a local session; the assert fails if WaitForConnection(10) returns false.
				UtilsClient.StartSingleplayer();

				// process updates to receive the Connected-Event
				bool connected = NetworkClient.Instance.WaitForConnection(10);
				Assert(connected, "Timeout: NetworkClient.WaitForConnection()");

				// count human players
				int humanCount = 0;
				// Counts templates that are both human-owned and carry PlayerStats; for example,
				// two such templates plus one AI template gives 2. Zero only warns, and more than
				// 2 trips the assert.
				foreach (Template entity in AllSceneTemplates)
				{
					if (!entity.Owner.IsHuman())
						continue;

					if (!entity.Has<PlayerStats>())
						continue;

					humanCount += 1;
				}

				if (humanCount <= 0) Warn("No HumanPlayer-Owned PlayerStats-Templates in this map");
				Assert(humanCount <= 2, "More than 2 player-owned PlayerStats-Templates in this map");


				// The same SceneInfo goes to client and server, and the server is put into endless
				// mode.
				SceneInfo currentScene = new SceneInfo(Application.loadedLevelName, humanCount, forceFaction);
				NetworkClient.Instance._EditorSetScene(currentScene);
				RNetworkServer.SetScene(currentScene, GameMode.SinglePlayer);
				RNetworkServer.SetGameSettings(new GameSettings() { EndlessMode = true });
				// make sure this player is reported as the hosting player
				NetworkClient.Instance.LocalPlayer.IsHostingPlayer = true;
			}
		}

		private void BootServer()
		{
			// The server runs synchronously if either the config or AlwaysSynch asks for it.
			Utils.SetSyncServer(Config.ConfigSyncServer || EvilSettings.AlwaysSynch);
			// Three cases: the host without exported maps boots from the live scene data; the host
			// with exported maps starts by scene info; a non-host starts no server.
			if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer && !Config.UseExportedMaps)
			{
				// boot up seltalia server
				BootServerParameter p = new BootServerParameter();

				p.worldTemplateName = AllSceneTemplates.First().ToString();
				p.serverTemplateNames = GetServerTemplateNames(AllSceneTemplates);
				p.allTemplateBlocks = GenerateAllTemplateBlocks();
				p.allAnimationAssignments = GenerateAllAnimationAssignments();

				p.loadedLevelName = UtilsClient.CurrentSceneInfo.SceneName;
				p.savefilename = UtilsClient.CurrentSceneInfo.FileName;
				p.audioLanguage = LocaManager.AudioLanguage;

				RNetworkServer.StartGameWithBootParam(p, LocaManager.AudioLanguage);
			}
			else if (NetworkClient.Instance.LocalPlayer.IsHostingPlayer)
				RNetworkServer.StartGame(UtilsClient.CurrentSceneInfo, LocaManager.AudioLanguage);
			// disable game objects for player entities without PlayerStatsClient
			// they will be handled once we receive the player id
			DisableMapObjects();
			// Only for an asynchronous server are profiler counters forwarded and an
			// EventManagerServer created.
			if (!Utils.IsSyncServer)
			{
				ProfilerShared.SendInfoAction += ProfilerClient.AddCounterItem;
				new EventManagerServer();
			}
		}

		private void DisableMapObjects()
		{
			// The assert reports misuse, and the return still guards edit mode.
			Assert(Application.isPlaying);
			if (!Application.isPlaying)
				return;

			foreach (Template sceneTemplate in AllSceneTemplates)
			{
				Assert(sceneTemplate.IsSceneTemplate, "Not a scene template: {0}", sceneTemplate);
				if (sceneTemplate.ClientPrefab == null) continue;
				// Each client prefab is deactivated first; those with PlayerStatsClient are
				// switched back on at once and registered with their owner.
				sceneTemplate.ClientPrefab.SetActive(false);
				if (sceneTemplate.ClientPrefab.GetComponent<PlayerStatsClient>() != null)
				{
					sceneTemplate.ClientPrefab.SetActive(true);
					OwnerClient._RegisterPlayerGameObject(sceneTemplate.Owner, sceneTemplate.ClientPrefab);
				}
			}
		}

		/// <summary>
		/// Builds (id, name) pairs from the included templates. Duplicate ids are still added but
		/// logged as errors. If no template uses Ids.ENTITY_ID_DEFAULT, a pair with that id and
		/// "World" is appended; for example, templates with ids 5 and 7 yield three pairs.
		/// </summary>
		private static List<Pair<int, string>> GetServerTemplateNames(IEnumerable<Template> templates)
		{
			var registeredIds = new HashSet<int>();
			var pairs = new List<Pair<int, string>>();
			bool hasGenericWorldEntity = false;
			foreach (Template t in templates)
			{
				if (!ShouldIncludeTemplate(t))
					continue;

				if (t.EntityId == Ids.ENTITY_ID_DEFAULT) hasGenericWorldEntity = true;

				pairs.Add(t.EntityId, t.ToString());
				bool added = registeredIds.Add(t.EntityId);
				if (!added)
				{
					Error("Multiple entities have the same ID, this will no work: " + templates.Where((x) => x.EntityId == t.EntityId).ToStringSeparator(", "));
				}
			}
			// if no world, add a generic one
			if (!hasGenericWorldEntity)
				pairs.Add(Ids.ENTITY_ID_DEFAULT, "World");

			return pairs;
		}



		public static void DestroyServerEntitiesForChildsOf(GameObject o)
		{
			// Does nothing when no map or no server World exists.
			if (instance == null || World.Instance == null)
				return;

			// Destroys the server entity behind o and every descendant that maps to a template.
			var objects = o.GetSelfAndChildrenRecursive();
			foreach (GameObject go in objects)
			{
				Template t = TemplateManager.FindTemplate(go);
				if (t == null)
					continue;

				Entity entity = World.Get(t.EntityId);
				if (entity != null)
					World.Destroy(entity);
			}
		}

		public static List<ServerAnimationAssignment> GenerateAllAnimationAssignments()
		{
			// One cache dictionary is passed to every GenerateServerAnimationData call, so all
			// assignments share it.
			var serverAnimEventsCache = new Dictionary<AnimationClip, ServerAnimationEventInfo[]>();
			var list = new List<ServerAnimationAssignment>();

			foreach (var animAss in Resources.FindObjectsOfTypeAll<AnimationAssignment>())
			{
				list.Add(animAss.GenerateServerAnimationData(serverAnimEventsCache));
			}

			return list;
		}

		public static List<Block> GenerateAllTemplateBlocks(bool sceneTemplatesOnly = false)
		{
			List<Block> listOfBlocks = new List<Block>();

			// FindObjectsOfTypeAll also returns loaded assets, so non-scene templates are included
			// when the flag is false.
			foreach (Template t in Resources.FindObjectsOfTypeAll<Template>())
			{
				if (sceneTemplatesOnly && !t.IsSceneTemplate)
					continue;

				Block block = t.GenerateBlock();
				listOfBlocks.Add(block);
			}

			return listOfBlocks;
		}

		[RPCTarget]
		private static void SetClientPrefabIndicies(List<Pair<string, int>> clientPrefabIndicies)
		{
			TemplateManager.SetClientPrefabIndicies(clientPrefabIndicies);
		}

		/// <summary>
		/// Child templates are excluded; non-scene templates and scene templates without a client
		/// prefab are included; otherwise the prefab must be active in the hierarchy.
		/// </summary>
		private static bool ShouldIncludeTemplate(Template t)
		{
			if (t.Parent != null) {
				// client knows the cases where parents are involved
				return false;
			}
			if (!t.IsSceneTemplate)
				return true;

			GameObject o = t.ClientPrefab;
			if (o == null)
				return true;

			return o.activeInHierarchy;
		}


		void OnDrawGizmos()
		{
			UnityEngine.Profiler.BeginSample("DrawInactiveGizoms");
			foreach (Template t in AllSceneTemplates)
			{
				if (t.IsActive)
					continue;

				Vector3 pos = t.ClientPrefab.transform.position;
				Renderer r = t.ClientPrefab.GetComponentInChildren<Renderer>();
				if (r != null)
					pos.y += r.bounds.size.y;
				Gizmos.DrawIcon(pos, "inactive.png", true);
			}
			UnityEngine.Profiler.EndSample();
		}

		public void UpdateAsync()
		{
			// Hooks follow the current state first; sync is then requested if debugForceSync,
			// AlwaysSynch, an attached debugger or script compilation applies.
			SetAsyncProfilingWithUnity(AsyncWorker.DEBUG_SYNC);

			bool syncMode = debugForceSync || EvilSettings.AlwaysSynch;
			syncMode |= Debugger.IsAttached;
			syncMode |= EditorApplication.isCompiling;

			SwitchSyncMode(syncMode);
		}

		private void SwitchSyncMode(bool state)
		{
			// No-op if already in the requested state. Hooks are removed before switching and
			// re-added from the actual resulting state, which the log shows beside the requested
			// one.
			if (state == AsyncWorker.DEBUG_SYNC)
				return;

			SetAsyncProfilingWithUnity(false);

			AsyncWorker.SetDebugSync(state);
			SetAsyncProfilingWithUnity(AsyncWorker.DEBUG_SYNC);

			LoggingBase<UnityEngine.Object>.Debug("SwitchSyncMode: requested {0}, got {1}", state, AsyncWorker.DEBUG_SYNC);
		}

		private void SetAsyncProfilingWithUnity(bool state)
		{
			// Nothing happens unless AllowAsyncProfiling is set, and the flag check prevents
			// double subscription.
			if (!EvilSettings.AllowAsyncProfiling)
				return;

			if (asyncProfilingWithUnityRegistered == state)
				return;

			asyncProfilingWithUnityRegistered = state;
			LoggingBase<UnityEngine.Object>.Debug("SetAsyncProfilingWithUnity: {0}", state);

			if (state)
			{
				ProfilerAsync.AsyncStartAction += BeginSampleUnity;
				ProfilerAsync.AsyncStopAction += EndSampleUnity;
			}
			else
			{
				ProfilerAsync.AsyncStartAction -= BeginSampleUnity;
				ProfilerAsync.AsyncStopAction -= EndSampleUnity;
			}
		}

		private void BeginSampleUnity(string context)
		{
			UnityEngine.Profiler.BeginSample(context);
		}

		private void EndSampleUnity(string context)
		{
			// The context is ignored because EndSample closes the most recent sample.
			UnityEngine.Profiler.EndSample();
		}

		public void UpdateAlways(ref bool updateView)
		{
			UpdateAsync();
		}

		public static void OnServerComponentCreated(int entityId, OwnerEn owner, int templateIndex,
			List<Pair<int, string>> childIdChain, bool onlyOnceChild, string entityTemplateName,
			string nonSceneTemplateName, List<string> autoAddClientComponents)
		{
			// Negative ids mark client-side entities and get no client object. A templateIndex of
			// -1 means no template, so only the auto-add components are recorded; otherwise a
			// missing object just logs a warning.
			Assert(entityId != 0);

			if (entityId < 0)
			{
				// don't create clientPrefab for entities of clients
				return;
			}

			if (templateIndex != -1)
			{
				var clientPrefab = FindUninitializedClientPrefab(templateIndex, childIdChain, entityId, onlyOnceChild);
				if (clientPrefab != null)
				{
					InitClientPrefab(clientPrefab, entityId, owner, entityTemplateName, nonSceneTemplateName, autoAddClientComponents);
				}
				else
				{
					Warn("Could not find clientObject for server Entity {0}, template {1}", entityId, entityTemplateName);
				}
			}
			else
			{
				NOMClient.Instance.AddAutoAddComponents(entityId, autoAddClientComponents);
			}
		}

		private static GameObject FindUninitializedClientPrefab(int templateIndex, List<Pair<int, string>> childIdChain, int entityID, bool onlyOnceChild)
		{
			{
				// if a template is child of a template, then the path is no longer resolveable, since we have already moved the parent to the test gameobject
				GameObject upcomingParent;
				// Step one: an object created earlier for this id is handed out and its entry
				// removed, so it is used once.
				if (upcomingParentEntities.TryGetValue(entityID, out upcomingParent))
				{
					upcomingParentEntities.Remove(entityID);
					return upcomingParent;
				}
			}

			if (childIdChain != null)
			{
				Assert(childIdChain.Count > 0, "List of child ids must not be empty when creating from root prefab. Call Sam.");
				// some child that have been created by a map may have been parented by some evil script and no longer have the path of a child template

				for (int i = 0; i < childIdChain.Count; i++)
				{
					var idPair = childIdChain[i];
					var parentEntityId = idPair.First;
					GameObject gameObject;
					if (!upcomingParentEntities.TryGetValue(parentEntityId, out gameObject) && NOMClient.Instance.HasNetworkObject(parentEntityId))
					{
						gameObject = NOMClient.Instance.GetClientGameObject(parentEntityId);
					}
					if (gameObject != null)
					{
						for (; i >= 0; i--)
						{
							var child = gameObject.FindChildIncludingInactive(childIdChain[i].Second);
							if (child == null)
							{
								var childId = childIdChain[i];
								child = new GameObject(childId.Second);
								child.transform.parent = gameObject.transform;
							}
							gameObject = child;
						}

						// onlyOnceChild returns the found object itself; otherwise a clone is
						// returned and the original child stays in place.
						return onlyOnceChild ? gameObject : CloneChildPrefab(entityID, gameObject);
					}
				}
			}
			// Step three: the root id is the last chain entry's id, or the entity itself when
			// there is no chain.
			int rootID = childIdChain != null && childIdChain.Count != 0 ? childIdChain[childIdChain.Count - 1].First : entityID;
			Template template = TemplateManager.GetRuntimeTemplate(templateIndex);
			Assert(template != null && template.ClientPrefab != null, "Unknown templateIndex or template.ClientPrefab is null: [{0}] entityID: {1}", templateIndex, entityID);
			if (template == null || template.ClientPrefab == null)
			{
				return null;
			}

			Assert(!template.IsSceneTemplate || rootID == template.EntityId, "Something in FindUninitializedClientPrefab is amiss: IsSceneTemplate: {0};   rootId: {1};   template.entityId:{2}", template.IsSceneTemplate, rootID, template.EntityId);

			var clientObject = template.RetrieveOrCreateClientObject(rootID);
			if (childIdChain != null)
			{
				for (int i = childIdChain.Count - 1; i >= 0; i--)
				{
					// mimic parent-child relationship for temp template, so we can find the entity by its entity id.
					if (!NOMClient.Instance.HasNetworkObject(childIdChain[i].First) || NOMClient.Instance.GetClientGameObject(childIdChain[i].First) == null)
					{
						upcomingParentEntities[childIdChain[i].First] = clientObject;
					}

					var child = clientObject.FindChildIncludingInactive(childIdChain[i].Second);
					if (child == null)
					{
						child = new GameObject(childIdChain[i].Second);
						child.transform.parent = clientObject.transform;
					}
					clientObject = child;
				}

				if (!onlyOnceChild)
				{
					// The actual client prefab is a child of the clientObject. Therefore we
					// need to clone it and fix the hierarchy so it becomes the clientObject
					clientObject = CloneChildPrefab(entityID, clientObject);
				}
			}
			return clientObject;
		}

		private static GameObject CloneChildPrefab(int entityID, GameObject orig)
		{
			// The clone gets the same parent and a name suffixed with the id; for example, "Hand"
			// for entity 42 becomes "Hand 42".
			GameObject clone = Instantiate(orig);
			clone.transform.parent = orig.transform.parent;				// fix hierarchy
			clone.name = orig.name + " " + entityID;					// fix name
			return clone;
		}

		/// <summary>
		/// Not thread safe!!
		/// </summary>
		private static void InitClientPrefab(GameObject clientObject, int entityId, OwnerEn owner, string entityTemplateName, string nonSceneTemplateName, List<string> autoAddClientComponents)
		{
			Assert(clientObject, Application.isPlaying, "Can not create client prefab when not running.");
			// An exception from SetActive is logged and setup continues: the object is registered,
			// the auto-add components are recorded, and an EntityReference is added if missing and
			// pre-initialized.
			try
			{
				clientObject.SetActive(true);
			}
			catch (Exception e)
			{
				Error(clientObject, e);
			}
			NOMClient.Instance.SetClientGameObject(entityId, clientObject);
			NOMClient.Instance.AddAutoAddComponents(entityId, autoAddClientComponents);
			clientObject.GetOrAddComponent<EntityReference>().PreInitialize(entityId, owner, entityTemplateName, nonSceneTemplateName);
		}

		private void OnGUI()
		{
			// Shown only while a client exists and is not connected to a game server; the
			// 300-pixel label starts 100 pixels left of the screen's center.
			if (NetworkClient.Instance != null && !NetworkClient.Instance.IsConnectedToGameServer)
			{
				GUI.Label(new Rect((Screen.width / 2) - 100, (Screen.height / 2) - 10, 300, 20), "We\'re _not_ connected to any server");
			}
		}

		[RPCTarget]
		private static void _EditorCopyToClipboard(string s)
		{
			// An RPC target that puts the given string on the system clipboard.
			GUIUtility.systemCopyBuffer = s;
		}


		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get; set; }
	}
}
