// Part of the stand-in for the engine's player: a map scene's objects. The engine builds them from the scene file,
// which is not written; the player builds them in code from the map export the server boots from
// (mapexports/<scene>.map): the scene's root objects, and for each exported entity that carries a PrefabReference its
// scene Template (in DungeonInitializer.AllSceneTemplates) with its client object and the game's client classes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seltalia.Client;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using UnityEngine;

static class MapScene
{
	// ConstantsClient first, as the others read it; the camera before Globals: the global features that Globals creates aim at it;
	// HotkeyManager (the key bindings of the shipped keybindings file) before the input modes, which read it.
	static readonly string[] RootObjects = { "Seltalia.Client.ConstantsClient", "Seltalia.Client.EvilCursor", "Seltalia.Client.GodsCamera", "Seltalia.Client.Globals",
		"DarkTonic.MasterAudio.MasterAudio, Assembly-CSharp-firstpass", "Seltalia.Client.Picking", "Seltalia.Client.TileMarkerManagerClient", "Seltalia.Client.HotkeyManager" };

	// The client classes of a scene object or a prefab (Prefabs), by the server component of its template (or of its include).
	internal static readonly Dictionary<string, Type[]> ClientClasses = new Dictionary<string, Type[]>
	{
		{ "PlayerStats", new[] { typeof(PlayerStatsClient), typeof(DigManagerClient), typeof(ImpersonateManagerClient), typeof(TutorialManagerClient),
			typeof(MissionGoalManagerClient), typeof(NotificationManagerClient), typeof(GameOverManagerUI), typeof(IdleManagerClient) } },
		{ "Region", new[] { typeof(Terrain), typeof(TerrainCollider), typeof(TerrainHeightmapExport), typeof(InsideTerrain), typeof(TileManagerClient),
			typeof(TileVisualization) } },
		{ "ServerEvilHand", new[] { typeof(EvilHand), typeof(EvilHandSage_GameController) } },
		{ "Combat", new[] { typeof(CombatClient) } },
		{ "Mover", new[] { typeof(ClientNavAgent) } },
		{ "Brain", new[] { typeof(UnitClient), typeof(Selectable) } },
		{ "Unit", new[] { typeof(DetailsProvider) } },
		{ "HordeCommonBrainData", new[] { typeof(CommonBrainDataClient) } },
		{ "SkillMaster", new[] { typeof(SkillMasterClient) } },
		{ "Skill", new[] { typeof(SkillClient) } },
		{ "Buff", new[] { typeof(BuffClient) } },
		{ "RtsOrderItem", new[] { typeof(RtsOrderItemClient) } },
		{ "RingMenuManager", new[] { typeof(RingMenuManagerClient) } },
		{ "Room", new[] { typeof(RoomClient) } },
		{ "ThroneRoom", new[] { typeof(ThroneRoomClient) } },
		{ "BuildRoomItem", new[] { typeof(BuildRoomItemClient) } },
		{ "BuildGimmickItem", new[] { typeof(BuildGimmickItemClient) } },
		{ "FillRoomItem", new[] { typeof(FillRoomItemClient) } },
		{ "SpawnItem", new[] { typeof(SpawnItemClient) } },
		{ "EvilLaughterRingMenuItem", new[] { typeof(RingMenuItemClient).Assembly.GetType("Seltalia.Client.GlobalHotkeyItem") } },
		{ "TierUpgradeItem", new[] { typeof(TierUpgradeItemClient) } },
		{ "Workshop", new[] { typeof(WorkshopClient) } },
		{ "Workstation", new[] { typeof(WorkstationClient) } },
		{ "ProducedResearchItem", new[] { typeof(ProducedResearchItemClient) } },
		{ "CancelResearchItem", new[] { typeof(CancelResearchItemClient) } },
		{ "Arena", new[] { typeof(ArenaClient) } },
		{ "MonsterInstructor", new[] { typeof(UpgradeRingGimmickClient) } },
		{ "MonsterTraining", new[] { typeof(MonsterTrainingClient) } },
		{ "MonsterTrainingItem", new[] { typeof(MonsterTrainingItemClient) } },
		{ "MonsterTrainingGenericTierItem", new[] { typeof(MonsterTrainingGenericTierItemClient) } },
	};

	internal static void Create(string scene)
	{
		foreach (string name in RootObjects)
			Program.CreateRootObject(name);
		// The outside view's unit control: the input mode of a view on another player's dungeon orders through it.
		Program.CreateRootObject("Seltalia.Client.RTSControl");
		CreateInputModes();

		GameObject initializerObject = new GameObject(typeof(DungeonInitializer).Name);
		initializerObject.SetActive(false);
		DungeonInitializer initializer = initializerObject.AddComponent<DungeonInitializer>();
		initializerObject.AddComponent<BucketBaker>();

		BootServerParameter map = new BootServerParameter { loadedLevelName = scene, allAnimationAssignments = new List<ServerAnimationAssignment>() };
		map.InitMissing();
		Dictionary<string, Block> blocks = new Dictionary<string, Block>();
		foreach (Block block in map.allTemplateBlocks)
			blocks[block.Name] = block;
		Prefabs.Create(map.allTemplateBlocks, blocks);
		// The hotkey mode's global hotkeys, which the scene names: the shipped templates of global hotkey items.
		UnityEngine.Object.FindObjectOfType<HotkeyInputMode>().globalHotkeys = map.allTemplateBlocks
			.Where(b => ClientClassesOf(b, blocks).Any(c => c.Name == "GlobalHotkeyItem")).Select(b => Template.Find(b.Name)).ToArray();
		foreach (Pair<int, string> entity in map.serverTemplateNames)
		{
			Block block;
			if (!blocks.TryGetValue(entity.Second, out block) || !block.FindChild("PrefabReference").IsValid)
				continue;
			GameObject clientObject = new GameObject(entity.Second.Substring(0, entity.Second.LastIndexOf('-')));
			clientObject.SetActive(false);
			AddClientClasses(clientObject, block, blocks);
			if (block.FindChild("Region").IsValid)
				PlaceRegion(clientObject, block.FindChild("Region"));
			Template template = ScriptableObject.CreateInstance<Template>();
			template.name = clientObject.name;
			template._sceneEntityId = entity.First;
			template.owner = (OwnerEn)Enum.Parse(typeof(OwnerEn), block.FindChild("Owner").Value);
			Prefabs.SetComponents(template, block);
			template.Include = Template.Find(block.FindChild("Include").Value);
			template._EditorSetClientPrefab(clientObject);
			initializer.AllSceneTemplates.Add(template);
		}
		initializerObject.SetActive(true);
	}

	// What the scene file sets on a region's object: the terrain covers the region's tiles, the tile manager knows their bounds.
	static void PlaceRegion(GameObject region, Block bounds)
	{
		Tile position = new Tile(int.Parse(bounds.FindChild("Position").FindChild("X").Value), int.Parse(bounds.FindChild("Position").FindChild("Z").Value));
		Tile size = new Tile(int.Parse(bounds.FindChild("Size").FindChild("X").Value), int.Parse(bounds.FindChild("Size").FindChild("Z").Value));
		region.GetComponent<Terrain>().terrainData = new TerrainData();
		region.GetComponent<InsideTerrain>().Resize(position, size);
		TileManagerClient tiles = region.GetComponent<TileManagerClient>();
		foreach (KeyValuePair<string, int> field in new Dictionary<string, int> { { "minX", position.X }, { "minY", position.Z }, { "maxX", size.X }, { "maxY", size.Z } })
			SetField(tiles, field.Key, field.Value);
	}

	// The root object EvilInputManager with each mode the game gets from it (its list defaultModes), all there before
	// the first of them wakes, and with what the scene gives them: the gamepad's selection marker (a blank circle), the
	// skill's place marker (a blank object) and the tile markers' textures (blank); the global hotkeys are set in Create.
	static void CreateInputModes()
	{
		GameObject inputObject = new GameObject(typeof(EvilInputManager).Name);
		inputObject.SetActive(false);
		EvilInputManager input = inputObject.AddComponent<EvilInputManager>();
		foreach (Type type in (Type[])typeof(EvilInputManager).GetField("defaultModes", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
			inputObject.AddComponent(type);
		GameObject marker = new GameObject(typeof(RTSMarker).Name);
		marker.SetActive(false);
		marker.transform.parent = input.transform;
		GameObject circle = new GameObject("SelectionCircle");
		circle.transform.parent = marker.transform;
		marker.AddComponent<Animator>();
		SetField(marker.AddComponent<RTSMarker>(), "selectionCircle", circle);
		marker.SetActive(true);
		SetField(input.GetComponent<RingMenuInputMode>(), "rtsMarker", marker.GetComponent<RTSMarker>());
		GameObject placeMarker = new GameObject("PlaceMarker");
		placeMarker.SetActive(false);
		placeMarker.transform.parent = input.transform;
		SetField(input.GetComponent<SkillCastMode>(), "placeMarkerPrefab", placeMarker);
		Texture blank = new Texture2D(1, 1);
		foreach (InputMode mode in input.GetComponents<InputMode>())
			foreach (FieldInfo field in mode.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => f.FieldType == typeof(Texture)))
				field.SetValue(mode, blank);
		inputObject.SetActive(true);
	}

	static void SetField(object target, string name, object value)
	{
		target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
	}

	// The client classes of the template, and a child object with those of each child template that has a client object,
	// switched off as a prefab is: the client switches on the copy it makes for the child entity.
	internal static void AddClientClasses(GameObject clientObject, Block block, Dictionary<string, Block> blocks)
	{
		foreach (Type type in ClientClassesOf(block, blocks))
			clientObject.AddComponent(type);
		foreach (Block child in block.FindChildren("Child"))
		{
			Block childBlock;
			if (!blocks.TryGetValue(child.Value, out childBlock) || !childBlock.FindChild("PrefabReference").IsValid)
				continue;
			GameObject childObject = new GameObject(child.Value.Substring(child.Value.LastIndexOf('.') + 1));
			childObject.SetActive(false);
			childObject.transform.parent = clientObject.transform;
			AddClientClasses(childObject, childBlock, blocks);
		}
	}

	internal static IEnumerable<Type> ClientClassesOf(Block block, Dictionary<string, Block> blocks)
	{
		Block include;
		if (block.FindChild("Include").IsValid && blocks.TryGetValue(block.FindChild("Include").Value, out include))
			block = include;
		IEnumerable<Type> types = ClientClasses.Where(c => block.FindChild(c.Key).IsValid).SelectMany(c => c.Value);
		// A room's own client class (ThroneRoomClient, WorkshopClient, ArenaClient) takes the plain RoomClient's place.
		return types.Where(t => !types.Any(other => other != t && t.IsAssignableFrom(other)));
	}
}
