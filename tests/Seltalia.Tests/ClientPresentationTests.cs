using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Seltalia.Client;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using SageInternal;
using SeltaliaAsync.Evil;
using UnityEngine;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// The client's presentation of synched state, without a screen: a door's animation wrapper and
	/// the dungeon's fog of war.
	/// </summary>
	public class ClientPresentationTests
	{
		/// <summary>The server's synch message: synch ids, each followed by its value.</summary>
		private sealed class Synch
		{
			private readonly MemoryStream stream = new MemoryStream();
			private readonly BinaryWriter writer;

			public Synch() { writer = new BinaryWriter(stream); }

			public Synch Add<T>(ushort synchId, T value)
			{
				Factory<ushort>.Instance.SerializeComplete(synchId, writer);
				Factory<T>.Instance.SerializeComplete(value, writer);
				return this;
			}

			public byte[] Bytes { get { writer.Flush(); return stream.ToArray(); } }
		}

		/// <summary>One client frame's handling of a synch message, as NetworkClient runs it.</summary>
		private static void ReceiveSynch(NOMClient nom, int entityId, byte[] message)
		{
			nom.ReceiveSynchDataMessage(entityId, message);
			nom.CallSynchItemCallbacks();
			nom.UpdatePendingSynchFroms();
			nom.CallOnAfterPropertySynch();
		}

		/// <summary>The server created the entity: the client object gets its id, owner and synched values.</summary>
		private static EntityReference Mirror(NOMClient nom, GameObject go, int entityId, OwnerEn owner, byte[] values)
		{
			var entity = go.GetComponent<EntityReference>() ?? go.AddComponent<EntityReference>();
			nom.SetClientGameObject(entityId, go);
			entity.PreInitialize(entityId, owner, null, null);
			nom.ReceiveSynchDataMessage(entityId, values);
			entity.Initialize();
			entity.CallCallbacks();
			return entity;
		}

		[Fact]
		public void SynchedDoorStateOpensAndClosesDoorAnimation()
		{
			const int doorId = 5101, unitId = 5102;
			const ushort stateId = 0xC651, aliveId = 0xE153; // DoorClient.state and .alive
			RemotesClient.InitClient();
			var nom = NOMClient.Instance ?? new NOMClient();
			try
			{
				// The door prefab: the door client on the entity, the Sage wrapper on its model.
				var library = ScriptableObject.CreateInstance<SageLibraryAsset>();
				library.Config.variables.Add(new SageVariableConfig { name = "open", type = SageVariableType.Enum });
				foreach (var trigger in new[] { "die", "hit_back", "hit_front" })
					library.Config.variables.Add(new SageVariableConfig { name = trigger, type = SageVariableType.Trigger });
				var door = new GameObject("door");
				door.SetActive(false);
				var model = new GameObject("door model");
				model.transform.parent = door.transform;
				var sage = model.AddComponent<DoorSage_GameController>();
				sage.libraryAsset = library;
				door.AddComponent<DoorClient>();
				door.SetActive(true);

				Mirror(nom, door, doorId, OwnerEn.SinglePlayer, new Synch().Add(stateId, DoorStateEn.Locked).Add(aliveId, true).Bytes);
				var unit = new GameObject("imp");
				Mirror(nom, unit, unitId, OwnerEn.SinglePlayer, new byte[0]);
				UnityEngine.StandIn.Engine.RunFrame();
				Assert.Equal(LockedEn.LockedForUnitsInHomeRegion, sage.Locked);

				// A unit walks in: the locked door stays shut.
				sage.OpenDoor(unit.transform);
				Assert.Equal(SageDoorState.Closed, sage.open);

				// The server unlocks it: the animation's open variable turns to the waiting unit's side.
				ReceiveSynch(nom, doorId, new Synch().Add(stateId, DoorStateEn.Unlocked).Bytes);
				Assert.Equal(SageDoorState.Open_Front, sage.open);

				// The server locks it again: it closes on the unit.
				ReceiveSynch(nom, doorId, new Synch().Add(stateId, DoorStateEn.Locked).Bytes);
				Assert.Equal(SageDoorState.Closed, sage.open);
			}
			finally
			{
				nom.OnServerShutdown();
				UnityEngine.StandIn.Engine.RunFrame();
				nom.Dispose();
			}
		}

		[Fact]
		public void DiscoveredTileRpcsLiftDungeonFog()
		{
			const int dungeonId = 5201;
			const ushort flagsId = 16362, wallUpgradesId = 52848; // TileManagerClient.tileFieldFlags, .wallUpgrades
			const ushort tileDiscoveredChangedRpc = 6362, discoverTilesRpc = 8120; // the ids RTileManagerClient sends
			RemotesClient.InitClient();
			var nom = NOMClient.Instance ?? new NOMClient();
			var scene = new List<GameObject>();
			try
			{
				// The scene's camera and services, then the player's dungeon: 8x8 tiles of undug rock from
				// tile (10, 20) on.
				AppGlobals.EnsureInstanceCreated();
				var camera = new GameObject("camera");
				scene.Add(camera);
				GodsCamera.mainCamera = camera.AddComponent<Camera>();
				scene.Add(new GameObject("Globals", typeof(Globals)));
				scene.Add(new GameObject("BucketBaker", typeof(BucketBaker)));
				var dungeon = new GameObject("dungeon");
				dungeon.SetActive(false);
				dungeon.transform.position = new Vector3(30f, 0f, 60f);
				dungeon.AddComponent<Terrain>().terrainData = new TerrainData { size = new Vector3(24f, 10f, 24f) };
				var tileManager = dungeon.AddComponent<TileManagerClient>();
				var prefab = new Dictionary<string, int> { { "minX", 10 }, { "minY", 20 }, { "maxX", 8 }, { "maxY", 8 } };
				foreach (var value in prefab)
					typeof(TileManagerClient).GetField(value.Key, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tileManager, value.Value);
				dungeon.AddComponent<TerrainHeightmapExport>();
				dungeon.AddComponent<InsideTerrain>();
				dungeon.SetActive(true);
				// As the map start does: the player objects reset, and the server told this client its owner.
				OwnerClient.Reset();
				OwnerClient.SetMyself(OwnerEn.SinglePlayer);
				Mirror(nom, dungeon, dungeonId, OwnerEn.SinglePlayer, new Synch()
					.Add(flagsId, new byte[8 * 8 * 5]).Add(wallUpgradesId, new List<SubTileImprovementData>()).Bytes);
				// The server has started the game: the loading screen's pause ends.
				RemotesClient.GetRpcTargetInfo((ushort)SpecialRPC.SystemOnGameServerStarted).Handle(0, new object[] { ServerState.GameHasStarted });
				var fog = dungeon.GetComponent<FogOfWarDungeon>();
				var fogTexture = (Texture2D)fog.Texture;
				var tile = new Tile(13, 23);
				Assert.False(fog.IsPointVisible(tile.GetCenterVec3()));

				// As the server's DungeonCloak reveals a cave: each tile's new status, then the rings for the fog.
				var cave = new List<Tile> { tile, new Tile(14, 23), new Tile(13, 24) };
				foreach (var t in cave)
					RemotesClient.GetRpcTargetInfo(tileDiscoveredChangedRpc).Handle(dungeonId, new object[] { t, true });
				RemotesClient.GetRpcTargetInfo(discoverTilesRpc).Handle(dungeonId, new object[] { cave, new List<int> { 0, 2 } });
				Assert.True(fog.IsPointVisible(tile.GetCenterVec3()));
				Assert.False(fog.IsPointVisible(new Tile(15, 23).GetCenterVec3()));
				// The tile's texel: 4 a tile, from the field's corner (10, 20) on.
				Assert.Equal(0f, fogTexture.GetPixels(3 * 4, 3 * 4, 1, 1)[0].b);

				// The fog lifts over the revealed tile once the reveal's delay has passed.
				UnityEngine.StandIn.Engine.FixedFrameTime = 0.1f;
				for (int i = 0; i < 3; i++)
					UnityEngine.StandIn.Engine.RunFrame();
				Assert.Equal(1f, fogTexture.GetPixels(3 * 4, 3 * 4, 1, 1)[0].b);
			}
			finally
			{
				UnityEngine.StandIn.Engine.FixedFrameTime = 0f;
				nom.OnServerShutdown();
				foreach (var go in scene)
					UnityEngine.Object.Destroy(go);
				UnityEngine.StandIn.Engine.RunFrame();
				GodsCamera.mainCamera = null;
				nom.Dispose();
			}
		}
	}
}
