// Stand-in for the Unity engine (Shader, Material, MaterialPropertyBlock): they keep the values set on them
// and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly HashSet<string> globalKeywords = new HashSet<string>();
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		public static int globalMaximumLOD { get; set; }

		// Shaders are compiled assets of the engine: Find hands out one that keeps its name.
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}

		public static int PropertyToID(string name)
		{
			lock (ids)
			{
				int id;
				if (!ids.TryGetValue(name, out id))
				{
					id = ids.Count + 1;
					ids[name] = id;
				}
				return id;
			}
		}

		internal static string IDToName(int id)
		{
			lock (ids)
			{
				foreach (var kv in ids)
				{
					if (kv.Value == id)
					{
						return kv.Key;
					}
				}
			}
			return "#" + id;
		}

		public static void EnableKeyword(string keyword)
		{
			globalKeywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			globalKeywords.Remove(keyword);
		}

		public static bool IsKeywordEnabled(string keyword)
		{
			return globalKeywords.Contains(keyword);
		}

		public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[name] = value;
		public static void SetGlobalMatrix(int id, Matrix4x4 value) => SetGlobalMatrix(IDToName(id), value);
		public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
		public static void SetGlobalTexture(int id, Texture value) => SetGlobalTexture(IDToName(id), value);
		public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
		public static void SetGlobalVector(int id, Vector4 value) => SetGlobalVector(IDToName(id), value);
	}

	/// <summary>Named shader values, shared by Material and MaterialPropertyBlock.</summary>
	internal class ShaderProperties
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal T Get<T>(string name)
		{
			object v;
			return values.TryGetValue(name, out v) && v is T ? (T)v : default(T);
		}

		internal void CopyTo(ShaderProperties other)
		{
			foreach (var kv in values)
			{
				other.values[kv.Key] = kv.Value;
			}
		}
	}

	public class Material : Object
	{
		readonly ShaderProperties props = new ShaderProperties();
		readonly List<string> keywords = new List<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			source.props.CopyTo(props);
			keywords.AddRange(source.keywords);
		}

		public Shader shader { get; set; }

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public string[] shaderKeywords
		{
			get { return keywords.ToArray(); }
			set
			{
				keywords.Clear();
				keywords.AddRange(value);
			}
		}

		public void EnableKeyword(string keyword)
		{
			if (!keywords.Contains(keyword))
			{
				keywords.Add(keyword);
			}
		}

		public void DisableKeyword(string keyword)
		{
			keywords.Remove(keyword);
		}

		public bool IsKeywordEnabled(string keyword)
		{
			return keywords.Contains(keyword);
		}

		/// <summary>
		/// In this stub this is true only for a name that was set on this material; Unity answers
		/// from the shader, so a property the shader declares counts even if it was never set.
		/// </summary>
		public bool HasProperty(string name)
		{
			return props.values.ContainsKey(name);
		}

		public bool HasProperty(int id)
		{
			return HasProperty(Shader.IDToName(id));
		}

		public bool SetPass(int pass)
		{
			return true;
		}

		public void SetFloat(string name, float value) => props.values[name] = value;
		public void SetFloat(int id, float value) => SetFloat(Shader.IDToName(id), value);
		public void SetInt(string name, int value) => props.values[name] = (float)value;
		public void SetInt(int id, int value) => SetInt(Shader.IDToName(id), value);
		public void SetColor(string name, Color value) => props.values[name] = value;
		public void SetColor(int id, Color value) => SetColor(Shader.IDToName(id), value);
		public void SetVector(string name, Vector4 value) => props.values[name] = value;
		public void SetVector(int id, Vector4 value) => SetVector(Shader.IDToName(id), value);
		public void SetMatrix(string name, Matrix4x4 value) => props.values[name] = value;
		public void SetMatrix(int id, Matrix4x4 value) => SetMatrix(Shader.IDToName(id), value);
		public void SetTexture(string name, Texture value) => props.values[name] = value;
		public void SetTexture(int id, Texture value) => SetTexture(Shader.IDToName(id), value);
		public void SetBuffer(string name, ComputeBuffer value) => props.values[name] = value;
		public void SetTextureOffset(string name, Vector2 value) => props.values[name + "_ST.offset"] = value;
		public void SetTextureScale(string name, Vector2 value) => props.values[name + "_ST.scale"] = value;

		/// <summary>
		/// A property that was never set gives the type's default here (0 for a float, null for a
		/// texture), where Unity gives the default value that the shader declares.
		/// </summary>
		public float GetFloat(string name) => props.Get<float>(name);
		public float GetFloat(int id) => GetFloat(Shader.IDToName(id));
		public int GetInt(string name) => (int)props.Get<float>(name);
		public int GetInt(int id) => GetInt(Shader.IDToName(id));
		public Color GetColor(string name) => props.Get<Color>(name);
		public Color GetColor(int id) => GetColor(Shader.IDToName(id));
		public Vector4 GetVector(string name) => props.Get<Vector4>(name);
		public Vector4 GetVector(int id) => GetVector(Shader.IDToName(id));
		public Matrix4x4 GetMatrix(string name) => props.Get<Matrix4x4>(name);
		public Matrix4x4 GetMatrix(int id) => GetMatrix(Shader.IDToName(id));
		public Texture GetTexture(string name) => props.Get<Texture>(name);
		public Texture GetTexture(int id) => GetTexture(Shader.IDToName(id));
		public Vector2 GetTextureOffset(string name) => props.Get<Vector2>(name + "_ST.offset");
		public Vector2 GetTextureScale(string name) => props.values.ContainsKey(name + "_ST.scale") ? props.Get<Vector2>(name + "_ST.scale") : Vector2.one;
	}

	public sealed class MaterialPropertyBlock
	{
		readonly ShaderProperties props = new ShaderProperties();

		public void Clear() => props.values.Clear();
		public void SetFloat(string name, float value) => props.values[name] = value;
		public void SetFloat(int id, float value) => SetFloat(Shader.IDToName(id), value);
		public void SetColor(string name, Color value) => props.values[name] = value;
		public void SetColor(int id, Color value) => SetColor(Shader.IDToName(id), value);
		public void SetVector(string name, Vector4 value) => props.values[name] = value;
		public void SetVector(int id, Vector4 value) => SetVector(Shader.IDToName(id), value);
		public void SetMatrix(string name, Matrix4x4 value) => props.values[name] = value;
		public void SetMatrix(int id, Matrix4x4 value) => SetMatrix(Shader.IDToName(id), value);
		public void SetTexture(string name, Texture value) => props.values[name] = value;
		public void SetTexture(int id, Texture value) => SetTexture(Shader.IDToName(id), value);
		public void AddFloat(int id, float value) => SetFloat(id, value);
		public void AddColor(int id, Color value) => SetColor(id, value);
		public void AddVector(int id, Vector4 value) => SetVector(id, value);
		public void AddMatrix(int id, Matrix4x4 value) => SetMatrix(id, value);
		public void AddTexture(int id, Texture value) => SetTexture(id, value);
		public float GetFloat(string name) => props.Get<float>(name);
		public Color GetColor(string name) => props.Get<Color>(name);
		public Vector4 GetVector(string name) => props.Get<Vector4>(name);
		public Texture GetTexture(string name) => props.Get<Texture>(name);

		internal void CopyTo(MaterialPropertyBlock other)
		{
			props.CopyTo(other.props);
		}
	}
}
