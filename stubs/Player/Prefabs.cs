// Part of the stand-in for the engine's player: the prefabs, the client objects of the non-scene (runtime) templates.
// The engine loads them as assets, which are not written; the player builds, for each template of templates.block, its
// client Template holding the template's component values and include, and for one that carries a PrefabReference a
// blank client object holding the game's client classes of the template's server components (MapScene.ClientClasses),
// and the parts the code gets from the object. They are built with each map scene, under an inactive holder so that,
// like assets, they take no part in the scene while a copy (the client object the client creates for an entity) is
// active; the Templates of the map before are dropped.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SageInternal;
using Seltalia.Client;
using Seltalia.Shared;
using UnityEngine;

static class Prefabs
{
	internal static void Create(IEnumerable<Block> templates, Dictionary<string, Block> blocks)
	{
		foreach (Template old in Resources.FindObjectsOfTypeAll<Template>().Where(t => !t.IsSceneTemplate))
			UnityEngine.Object.DestroyImmediate(old);
		GameObject assets = new GameObject(typeof(Prefabs).Name);
		assets.SetActive(false);
		List<Template> created = new List<Template>();
		foreach (Block block in templates)
		{
			if (block.FindChild("SceneEntityId").IsValid)
				continue;
			Template template = ScriptableObject.CreateInstance<Template>();
			template.name = block.Name;
			// Registered under its name (Template.Find), as an asset is once named.
			template.OnValidate();
			SetComponents(template, block);
			created.Add(template);
			if (!block.FindChild("PrefabReference").IsValid)
				continue;
			GameObject prefab = new GameObject(block.Name);
			prefab.transform.parent = assets.transform;
			MapScene.AddClientClasses(prefab, block, blocks);
			if (prefab.GetComponent<EvilHand>() != null)
				AddHandParts(prefab);
			template._EditorSetClientPrefab(prefab);
		}
		foreach (Template template in created)
			template.Include = Template.Find(blocks[template.name].FindChild("Include").Value);
	}

	// What an exported Template holds: the values of its template's components (as the Template's serialized block).
	internal static void SetComponents(Template template, Block block)
	{
		Block components = block.RemoveWhere(c => c.Name == "Include" || c.Name == "Child" || c.Name == "SceneEntityId");
		typeof(Template).GetField("serializedBlock", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(template, components.ToTopLevelString().Split('\n'));
		template.OnAfterDeserialize();
	}

	// What EvilHand's start gets from its object: the physics simulator it copies, the hand's mesh (with a blank material)
	// and its two lights; and its animation library, blank, with the variables EvilHandSage_BaseController looks up.
	static void AddHandParts(GameObject hand)
	{
		GameObject simulator = new GameObject(typeof(EvilHandSimulator).Name);
		simulator.transform.parent = hand.transform.parent;
		simulator.AddComponent<EvilHandSimulator>();
		hand.GetComponent<EvilHand>().PhysicsSimulator = simulator;
		foreach (string part in new[] { "Mesh", "Light_Unit", "Light_Dungeon" })
			new GameObject(part).transform.parent = hand.transform;
		hand.transform.FindChild("Mesh").gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
		hand.transform.FindChild("Light_Unit").gameObject.AddComponent<Light>();
		hand.transform.FindChild("Light_Dungeon").gameObject.AddComponent<Light>();
		SageLibraryAsset library = ScriptableObject.CreateInstance<SageLibraryAsset>();
		library.name = hand.name;
		foreach (KeyValuePair<string, SageVariableType> variable in new Dictionary<string, SageVariableType> { { "clicking", SageVariableType.Float },
			{ "picking_variation", SageVariableType.Float }, { "EvilHandState", SageVariableType.Enum }, { "slap_type", SageVariableType.Enum },
			{ "idle_animation", SageVariableType.Trigger }, { "Slap", SageVariableType.Trigger }, { "stop_idle_animation", SageVariableType.Trigger } })
			library.Config.variables.Add(new SageVariableConfig { name = variable.Key, type = variable.Value });
		hand.GetComponent<EvilHandSage_GameController>().libraryAsset = library;
	}
}
