// Stand-in for the Unity engine (textures): textures keep their size, settings and the pixels set on them;
// render textures hold nothing and nothing is drawn into them. Texture2D writes and reads PNG files itself.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7,
		DXT1 = 10,
		DXT5 = 12,
		BGRA32 = 14,
		RGBAHalf = 17,
		RGBAFloat = 20,
		PVRTC_RGB2 = 30,
		PVRTC_RGBA2 = 31,
		PVRTC_RGB4 = 32,
		PVRTC_RGBA4 = 33,
		ETC_RGB4 = 34,
		ATC_RGB4 = 35,
		ATC_RGBA8 = 36
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		ARGBFloat = 11
	}

	public enum RenderTextureReadWrite
	{
		Default = 0,
		Linear = 1,
		sRGB = 2
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public TextureWrapMode wrapMode { get; set; }

		public int anisoLevel { get; set; } = 1;

		public float mipMapBias { get; set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.format = format;
			mipmapCount = mipmap ? 1 + (int)Math.Log(Math.Max(1, Math.Max(width, height)), 2) : 1;
			Resize(width, height);
		}

		public TextureFormat format { get; private set; }

		public int mipmapCount { get; private set; }

		public bool Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
			return true;
		}

		/// <summary>
		/// hasMipMap is ignored and mipmapCount keeps the value set by the constructor. Unity's
		/// Resize rebuilds the mip chain to match.
		/// </summary>
		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			this.format = format;
			return Resize(width, height);
		}

		public void SetPixel(int x, int y, Color color)
		{
			// A point outside the texture is dropped in this stub. Unity clamps or repeats the
			// coordinates according to wrapMode.
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				pixels[y * width + x] = color;
			}
		}

		/// <summary>
		/// This is private here, unlike Unity's public GetPixel. Out-of-range coordinates are
		/// always clamped, whereas Unity clamps or repeats them according to wrapMode.
		/// </summary>
		Color GetPixel(int x, int y)
		{
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}

		public void SetPixels(Color[] colors)
		{
			// A short array fills only the first pixels, with no error. Unity refuses an array
			// smaller than the texture.
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		// Only the full-size level is kept; the smaller mip levels follow from it.
		public void SetPixels(Color[] colors, int miplevel)
		{
			if (miplevel == 0)
			{
				SetPixels(colors);
			}
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
				}
			}
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		// A smaller mip level is sampled from the full-size pixels.
		public Color[] GetPixels(int miplevel)
		{
			int w = Math.Max(1, width >> miplevel), h = Math.Max(1, height >> miplevel);
			var result = new Color[w * h];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					result[y * w + x] = GetPixel(x << miplevel, y << miplevel);
				}
			}
			return result;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var result = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
			{
				for (int i = 0; i < blockWidth; i++)
				{
					result[j * blockWidth + i] = GetPixel(x + i, y + j);
				}
			}
			return result;
		}

		public void Apply()
		{
		}

		/// <summary>
		/// Neither Apply overload does anything, so the pixels stay readable even when
		/// makeNoLongerReadable is true. In Unity, GetPixels and the other reads then fail.
		/// </summary>
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
		{
		}

		// Nothing is ever rendered, so the pixels read from the screen or a render texture are clear.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int j = 0; j < (int)source.height; j++)
			{
				for (int i = 0; i < (int)source.width; i++)
				{
					SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 0f));
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			var raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[y * width + x];
					raw.WriteByte(c.r);
					raw.WriteByte(c.g);
					raw.WriteByte(c.b);
					raw.WriteByte(c.a);
				}
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new MemoryStream();
			WriteInt(header, width);
			WriteInt(header, height);
			header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			WriteChunk(png, "IHDR", header.ToArray());
			WriteChunk(png, "IDAT", Zlib(raw.ToArray()));
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads 8-bit RGB and RGBA PNG files (as EncodeToPNG writes them); anything else is refused.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
			{
				return false;
			}
			int w = 0, h = 0, colorType = 0, depth = 0;
			var idat = new MemoryStream();
			for (int p = 8; p + 8 <= data.Length;)
			{
				int len = ReadInt(data, p);
				string type = System.Text.Encoding.ASCII.GetString(data, p + 4, 4);
				if (type == "IHDR")
				{
					w = ReadInt(data, p + 8);
					h = ReadInt(data, p + 12);
					depth = data[p + 16];
					colorType = data[p + 17];
				}
				else if (type == "IDAT")
				{
					idat.Write(data, p + 8, len);
				}
				p += 12 + len;
			}
			if (depth != 8 || (colorType != 6 && colorType != 2) || data[28] != 0)
			{
				return false;
			}
			int bpp = colorType == 6 ? 4 : 3;
			int stride = w * bpp;
			var raw = new MemoryStream();
			using (var z = new DeflateStream(new MemoryStream(idat.ToArray(), 2, (int)idat.Length - 2), CompressionMode.Decompress))
			{
				z.CopyTo(raw);
			}
			byte[] b = raw.ToArray();
			// format and mipmapCount stay as they were. Unity's LoadImage turns a texture loaded
			// from PNG into ARGB32.
			Resize(w, h);
			var prev = new byte[stride];
			for (int row = 0; row < h; row++)
			{
				int filter = b[row * (stride + 1)];
				var line = new byte[stride];
				Array.Copy(b, row * (stride + 1) + 1, line, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int left = i >= bpp ? line[i - bpp] : 0;
					int up = prev[i];
					int upLeft = i >= bpp ? prev[i - bpp] : 0;
					int add = filter == 1 ? left : filter == 2 ? up : filter == 3 ? (left + up) / 2 : filter == 4 ? Paeth(left, up, upLeft) : 0;
					line[i] = (byte)(line[i] + add);
				}
				for (int x = 0; x < w; x++)
				{
					int o = x * bpp;
					pixels[(h - 1 - row) * w + x] = new Color32(line[o], line[o + 1], line[o + 2], bpp == 4 ? line[o + 3] : (byte)255);
				}
				prev = line;
			}
			return true;
		}

		static int Paeth(int a, int b, int c)
		{
			int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		static int ReadInt(byte[] d, int p)
		{
			return d[p] << 24 | d[p + 1] << 16 | d[p + 2] << 8 | d[p + 3];
		}

		static void WriteInt(Stream s, int v)
		{
			s.WriteByte((byte)(v >> 24));
			s.WriteByte((byte)(v >> 16));
			s.WriteByte((byte)(v >> 8));
			s.WriteByte((byte)v);
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			WriteInt(s, body.Length);
			byte[] all = new byte[4 + body.Length];
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, all, 0);
			Array.Copy(body, 0, all, 4, body.Length);
			s.Write(all, 0, all.Length);
			uint crc = 0xFFFFFFFF;
			foreach (byte x in all)
			{
				crc ^= x;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			WriteInt(s, (int)~crc);
		}

		static byte[] Zlib(byte[] raw)
		{
			var o = new MemoryStream();
			o.WriteByte(0x78);
			o.WriteByte(0x9C);
			using (var z = new DeflateStream(o, CompressionMode.Compress, true))
			{
				z.Write(raw, 0, raw.Length);
			}
			uint a = 1, b = 0;
			foreach (byte x in raw)
			{
				a = (a + x) % 65521;
				b = (b + a) % 65521;
			}
			WriteInt(o, (int)(b << 16 | a));
			return o.ToArray();
		}
	}

	public sealed class Texture3D : Texture
	{
		Color[] pixels;

		public Texture3D(int width, int height, int depth, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
			pixels = new Color[width * height * depth];
		}

		public int depth { get; private set; }

		public TextureFormat format { get; private set; }

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void Apply()
		{
		}
	}

	public sealed class Cubemap : Texture
	{
		public TextureFormat format { get; private set; }
	}

	// A movie shows nothing: it counts as playing from Play until its duration has passed (at once for a
	// movie of no duration), or until Stop.
	public sealed class MovieTexture : Texture
	{
		bool playing;
		float startedAt;

		public AudioClip audioClip { get; internal set; }

		public float duration { get; internal set; }

		public bool isPlaying
		{
			get { return playing && Time.unscaledTime - startedAt < duration; }
		}

		public void Play()
		{
			playing = true;
			startedAt = Time.unscaledTime;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public class RenderTexture : Texture
	{
		static RenderTexture activeTexture;

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.ARGB32, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
			sRGB = readWrite == RenderTextureReadWrite.sRGB;
		}

		public static RenderTexture active
		{
			get { return activeTexture; }
			set { activeTexture = value; }
		}

		public int depth { get; set; }

		public RenderTextureFormat format { get; set; }

		public bool sRGB { get; private set; }

		public int antiAliasing { get; set; } = 1;

		public bool useMipMap { get; set; }

		public bool isVolume { get; set; }

		public int volumeDepth { get; set; }

		public bool enableRandomWrite { get; set; }

		public bool created { get; private set; }

		public bool Create()
		{
			created = true;
			return true;
		}

		public void Release()
		{
			created = false;
		}

		public RenderBuffer colorBuffer
		{
			get { return new RenderBuffer(); }
		}

		public RenderBuffer depthBuffer
		{
			get { return new RenderBuffer(); }
		}

		public void MarkRestoreExpected()
		{
		}

		/// <summary>
		/// Each call builds a new texture, and ReleaseTemporary does nothing. Nothing is pooled or
		/// reused, as Unity does with temporary render textures.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.ARGB32, RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default)
		{
			return new RenderTexture(width, height, depthBuffer, format, readWrite);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
		}
	}
}
