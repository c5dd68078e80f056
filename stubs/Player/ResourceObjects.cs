// Part of the stand-in for the engine's player: the assets the game loads by name through Resources.Load that are
// not text files. They are not written; the player builds each the first time the game asks for it (the engine
// stand-in's Resources.Load asks through Engine.ResourceLoading) as a blank placeholder, since missing art is blank:
// an inactive object kept over scene loads, as a prefab is, with the components the code gets from it and a blank
// material on its renderer.
using System;
using System.Collections.Generic;
using Seltalia.Client;
using UnityEngine;

static class ResourceObjects
{
	// The components of each placeholder by its path.
	static readonly Dictionary<string, Type[]> Placeholders = new Dictionary<string, Type[]>
	{
		// A tile's marker (TileMarker.CreateMarker): its TileMarker and the renderer that shows its layer.
		{ "TileMarker", new[] { typeof(MeshRenderer), typeof(TileMarker) } },
	};

	static readonly Dictionary<string, GameObject> Built = new Dictionary<string, GameObject>();

	internal static UnityEngine.Object Load(string path)
	{
		Type[] components;
		GameObject prefab;
		if (!Placeholders.TryGetValue(path, out components))
			return null;
		if (Built.TryGetValue(path, out prefab) && prefab != null)
			return prefab;
		prefab = new GameObject(path);
		prefab.SetActive(false);
		UnityEngine.Object.DontDestroyOnLoad(prefab);
		foreach (Type type in components)
			prefab.AddComponent(type);
		foreach (Renderer renderer in prefab.GetComponents<Renderer>())
			renderer.sharedMaterial = new Material((Shader)null);
		return Built[path] = prefab;
	}
}
