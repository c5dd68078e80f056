/*
 * Debug component that dumps memory use to the log. Two seconds after Start it forces a garbage
 * collection and an unused-asset unload, then logs counts and runtime sizes of loaded textures and
 * meshes. PrintGameObjects totals objects and bytes per type and lists each object when verbose.
 * PrintAll combines the profiler header with broader object sets. An on-screen menu loads one of
 * three scenes.
 */
using System.Text;
using Seltalia.Client;
using UnityEngine;

public class MemDump : MonoBehaviour
{
	private float restartAtTime;

	private float memDumpIn;

    private static int texDumpCounter;

	private static bool gcCollect = true;
	private static bool resUnload = true;

	void Start()
	{
		this.memDumpIn = Time.time + 2f;
		this.restartAtTime = Time.time + 10f;
	}

	void PrintGameObjects<T>(bool verbose, string prefix, T[] gos) where T : UnityEngine.Object
	{
		int _Objs = 0;
		int _Bytes = 0;
		StringBuilder _SB = new StringBuilder();
		foreach (T _Object in gos)
		{
			_Objs++;
            int _BytesOfObject = Profiler.GetRuntimeMemorySize(_Object);
			_Bytes += _BytesOfObject;
			if (verbose)
			{
                Texture2D _Texture = _Object as Texture2D;
                if (_Texture != null)
                {
                    _SB.AppendFormat("MLF \t\t{0}: {1} (mem: {2} bytes) size: {3}x{4} format: {5}\n", _Object.GetType(), _Object.name, _BytesOfObject, _Texture.width, _Texture.height, _Texture.format);
                }
                else
                {
                    _SB.AppendFormat("MLF \t\t{0}: {1} (mem: {2} bytes)\n", _Object.GetType(), _Object.name, _BytesOfObject);
                }
            }
		}
		if (verbose)
		{
            // Byte sums are integers and the kb and mb figures use integer division, so 1,572,864
            // bytes report as 1536 kb and 1 mb.
            LoggingBase<UnityEngine.Object>.Info("MLF {4}: {0} using {1} kb ({2} mb)\n{3}", _Objs, (_Bytes / 1024), _Bytes / 1024 / 1024, _SB.ToString(), prefix);
		}
		else
		{
            LoggingBase<UnityEngine.Object>.Info("MLF {3}: {0} using {1} kb ({2} mb)", _Objs, (_Bytes / 1024), _Bytes / 1024 / 1024, prefix);
		}
	}

	void PrintHeader()
	{
		// Profiler byte counts are converted to whole megabytes.
		LoggingBase<UnityEngine.Object>.Info("MLF Mono (used),Mono (heap),Total (unused),Total (allocated),Total (reserved),{0},{1},{2},{3},{4}", Profiler.GetMonoUsedSize() / 1024 / 1024, Profiler.GetMonoHeapSize() / 1024 / 1024, Profiler.GetTotalUnusedReservedMemory() / 1024 / 1024, Profiler.GetTotalAllocatedMemory() / 1024 / 1024, Profiler.GetTotalReservedMemory() / 1024 / 1024);
	}

	void PrintAll(bool verbose)
	{
		this.PrintHeader();

		// Scene-wide sets from Resources.FindObjectsOfTypeAll also include inactive and asset
		// objects. They are printed only in the short form, while the loaded sets are printed
		// either way.
		if (!verbose)
		{
			this.PrintGameObjects<GameObject>(verbose, "GameObjects (scene)", Resources.FindObjectsOfTypeAll<GameObject>());
			this.PrintGameObjects<Texture>(verbose, "Texture (scene)", Resources.FindObjectsOfTypeAll<Texture>());
			this.PrintGameObjects<Texture>(verbose, "Texture (loaded)", UnityEngine.Object.FindObjectsOfType<Texture>());
		}

		this.PrintGameObjects<GameObject>(verbose, "GameObjects (loaded)", UnityEngine.Object.FindObjectsOfType<GameObject>());
		this.PrintGameObjects<ScriptableObject>(verbose, "ScriptableObject (loaded)", UnityEngine.Object.FindObjectsOfType<ScriptableObject>());
	}

	void Update()
	{
		if (Time.time > memDumpIn)
		{
			// Collecting and unloading first means the counts below reflect only what survives
			// cleanup.
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			PlayMakerGlobals.ResetInstance();
			this.PrintGameObjects<Texture2D>(true, "Texture2D", UnityEngine.Object.FindObjectsOfType<Texture2D>());
            this.PrintGameObjects<Mesh>(true, "Mesh", UnityEngine.Object.FindObjectsOfType<Mesh>());
			// Pushing the next dump 1000 seconds out makes this effectively a one-shot after the
			// first trigger.
			this.memDumpIn = Time.time + 1000f;
			this.restartAtTime = Time.time + 2f;
		}
	}

	void OnGUI()
	{
		if (GUI.Button(new Rect(100f, 100f, 100f, 100f), "ambush"))
		{
			Application.LoadLevel("ambush");
		}

		if (GUI.Button(new Rect(300f, 100f, 100f, 100f), "imitest"))
		{
			Application.LoadLevel("imitest");
		}

		if (GUI.Button(new Rect(500f, 100f, 100f, 100f), "multi_400"))
		{
			Application.LoadLevel("multi_400");
		}
	}
}
