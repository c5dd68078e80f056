/*
 * Estimates texture memory from pixel format and dimensions, and resizes Texture2D arrays while
 * destroying dropped entries. Bits per pixel come from the concrete texture type's format, and the
 * size sums mip levels for 2D and render textures.
 */
using System;
using System.Linq;
using UnityEngine;

public static class TextureExtensions
{
	public static int GetBitsPerPixel(
		this Texture self
	)
	{
		if (self is Texture2D)
			return GetBitsPerPixel(((Texture2D)self).format);
		if (self is Texture3D)
			return GetBitsPerPixel(((Texture3D)self).format);
		if (self is Cubemap)
			return GetBitsPerPixel(((Cubemap)self).format);
		if (self is RenderTexture)
			return GetBitsPerPixel(((RenderTexture)self).format);
		// Texture types other than these four throw.
		throw new System.NotImplementedException();
	}
	
	public static int CalculateSizeInBytes(
		this Texture self
	)
	{
		var w = self.width;
		var h = self.height;
		var bits = self.GetBitsPerPixel();
		if (self is Texture2D)
		{
			Texture2D tex = (Texture2D)self;
			var mips = tex.mipmapCount;
			int mip = 1;
			int result = 0;
			// Each mip level halves width and height. Example: a 256x256 RGBA32 texture with 3
			// mips is 262144 + 65536 + 16384 = 344064 bytes.
			for (; mip <= mips; ++mip)
			{
				// The long cast keeps the product from overflowing int before the division.
				result += (int)((long)w * h * bits / 8);
				w /= 2;
				h /= 2;
			}
			return result;
		}
		if (self is Texture3D)
		{
			Texture3D tex = (Texture3D)self;
			return (int)((long)w * h * tex.depth * bits / 8);
		}
		if (self is Cubemap)
		{
			Cubemap cube = self as Cubemap;
			return (int)((long)w * h * 6 * bits / 8); // i wonder, does cube textures have mipmaps?
		}
		if (self is RenderTexture)
		{
			RenderTexture rt = (RenderTexture)self;
			int result = 0;
			// The loop runs at least once and continues only while mipmaps are used and both
			// halved sizes stay above zero. Example: a 4x2 ARGB32 texture with mipmaps gives 32 +
			// 8 = 40 bytes, then stops at 1x0.
			do
			{
				result += (int)((long)Mathf.Max(1, w) * Mathf.Max(1, h) * bits / 8);

				w /= 2;
				h /= 2;
			}
			while (w > 0 && h > 0 && rt.useMipMap);
			
			// Volume render textures multiply the per-slice size by their depth.
			return result * (rt.isVolume ? rt.volumeDepth : 1);
		}
		return 0;
	}
	
	static int GetBitsPerPixel(
		RenderTextureFormat format
	)
	{
		switch (format)
		{
			case RenderTextureFormat.ARGB32:
				return 32;
			case RenderTextureFormat.Depth:
				return 32;
			case RenderTextureFormat.ARGBFloat:
				return 128;
			case RenderTextureFormat.ARGBHalf:
				return 64;
			default:
				throw new System.NotImplementedException("Unhandled RenderTextureFormat: " + format);
		}
	}
	
	static int GetBitsPerPixel(
		TextureFormat format
	)
	{
		switch (format)
		{
			case TextureFormat.Alpha8:
				return 8;
			case TextureFormat.ARGB4444:
				return 16;
			case TextureFormat.RGB24:
				return 24;
			case TextureFormat.RGBA32:
				return 32;
			case TextureFormat.ARGB32:
				return 32;
			case TextureFormat.RGB565:
				return 16;
			case TextureFormat.DXT1:
				return 4;
			case TextureFormat.DXT5:
				return 8;
			case TextureFormat.PVRTC_RGB2:
				return 2;
			case TextureFormat.PVRTC_RGBA2:
				return 2;
			case TextureFormat.PVRTC_RGB4:
				return 4;
			case TextureFormat.PVRTC_RGBA4:
				return 4;
			case TextureFormat.ETC_RGB4:
				return 4;
			case TextureFormat.ATC_RGB4:
				return 4;
			case TextureFormat.ATC_RGBA8:
				return 8;
			case TextureFormat.BGRA32:
				return 32;
			default:
				// Unlisted formats log a warning and count as 0 bits, so their size comes out as
				// 0.
				Debug.LogWarning("Unhandled texture format in GetBitsPerPixel: " + format);
				return 0;
		}
	}
	
	public static void ResizeTexture2DArray(
		ref Texture2D[] textures,
		int count
	)
	{
		// A count of zero or less destroys every texture and nulls the array; Destroy is deferred
		// in play mode, and DestroyImmediate is used otherwise.
		if (count <= 0)
		{
			if (textures == null)
				return;

			for (int i = 0; i < textures.Length; ++i)
			{
				if (Application.isPlaying)
					UnityEngine.Object.Destroy(textures[i]);
				else
					UnityEngine.Object.DestroyImmediate(textures[i]);
			}

			textures = null;
		}
		else
		{
			Texture2D[] oldTextures = textures;
							
			textures = new Texture2D[count];

			if (oldTextures == null)
				return;
			
			for (int i = 0; i < oldTextures.Length; ++i)
			{
				// The first count textures carry over, and the rest are destroyed.
				if (i < count)
					textures[i] = oldTextures[i];
				else
				{
					if (Application.isPlaying)
						UnityEngine.Object.Destroy(oldTextures[i]);
					else
						UnityEngine.Object.DestroyImmediate(oldTextures[i]);
				}
			}
		}
	}
}
