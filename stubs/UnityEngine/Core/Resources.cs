// Stand-in for the Unity engine: Resources finds assets by path under Data/Resources below the working folder.
// Only text assets can be read from files there; for every other kind, and when there is no file, Load gives the asset
// the program builds for the path (Engine.ResourceLoading) if it is of the kind asked for, else null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
	/// <summary>
	/// TextAsset holds the bytes that Resources reads from a file, and its text getter decodes them
	/// as UTF-8 on every read.
	/// </summary>
	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;

		public TextAsset()
		{
			m_Bytes = new byte[0];
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public byte[] bytes { get { return m_Bytes; } }

		public override string ToString()
		{
			return text;
		}
	}

	public sealed class Resources
	{
		static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".xml", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };

		internal static string Folder { get { return Path.Combine(Application.dataPath, "Resources"); } }

		static TextAsset LoadText(string path)
		{
			string basePath = Path.Combine(Folder, path);
			foreach (string ext in s_TextExtensions)
			{
				string file = basePath + ext;
				if (File.Exists(file))
				{
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileNameWithoutExtension(file);
					return asset;
				}
			}
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object found = systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) ? LoadText(path) : null;
			if (found == null && Engine.ResourceLoading != null)
				found = Engine.ResourceLoading(path);
			return systemTypeInstance.IsInstanceOfType(found) ? found : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		/// <summary>
		/// Unlike Load, this never calls Engine.ResourceLoading, so it returns only text files
		/// found directly in that folder, and it returns an empty array for any type a TextAsset
		/// cannot be.
		/// </summary>
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string dir = Path.Combine(Folder, path);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
			{
				foreach (string file in Directory.GetFiles(dir))
				{
					if (Array.IndexOf(s_TextExtensions, Path.GetExtension(file).ToLowerInvariant()) < 0)
						continue;
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileNameWithoutExtension(file);
					list.Add(asset);
				}
			}
			return list.ToArray();
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] found = LoadAll(path, typeof(T));
			T[] result = new T[found.Length];
			for (int i = 0; i < found.Length; i++)
				result[i] = (T)found[i];
			return result;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return Engine.FindObjects(type, true).ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<Object> found = Engine.FindObjects(typeof(T), true);
			T[] result = new T[found.Count];
			for (int i = 0; i < result.Length; i++)
				result[i] = (T)found[i];
			return result;
		}

		/// <summary>
		/// Unloads nothing here, while Unity frees assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
