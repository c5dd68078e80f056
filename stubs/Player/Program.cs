// Stand-in for the engine's player: the engine is the game's host and is not rebuilt. It creates the root
// objects of the boot scene with the game's classes, runs the engine stand-in's frames until Application.Quit,
// and creates the root objects of each scene the game loads. Scene files are not written: each scene is the
// list of classes its jobs start from, found by name as the engine finds a scene's scripts. The assets the game loads
// by name are built by ResourceObjects.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static class Program
{
	const string BootScene = "FirstScene";
	const string MainMenuScene = "MainMenu";

	static readonly Dictionary<string, string[]> Scenes = new Dictionary<string, string[]>
	{
		// AppGlobalsEditor makes AppGlobals exist before FirstScene uses it.
		{ BootScene, new[] { "Seltalia.Client.AppGlobalsEditor", "FirstScene" } },
		{ MainMenuScene, new[] { "Seltalia.Client.EvilCursor", "Seltalia.Client.MainMenu" } },
	};

	static int Main(string[] args)
	{
		Boot();
		while (!Engine.QuitRequested)
			Engine.RunFrame();
		return 0;
	}

	internal static void Boot()
	{
		Engine.SceneLoading = CreateRootObjects;
		Engine.ResourceLoading = ResourceObjects.Load;
		// The player loads its first scene as any other: at the end of the first frame.
		Application.LoadLevel(BootScene);
	}

	static void CreateRootObjects(string scene)
	{
		string[] classes;
		Debug.Log("Player: scene " + scene);
		if (!Scenes.TryGetValue(scene, out classes))
		{
			MapScene.Create(scene);
			return;
		}
		foreach (string name in classes)
			CreateRootObject(name);
	}

	internal static void CreateRootObject(string name)
	{
		Type type = Type.GetType(name.Contains(",") ? name : name + ", Assembly-CSharp", true);
		new GameObject(type.Name, type);
	}
}
