/*
 * A texture that callers fill texel by texel and then push with Apply, with three back ends behind
 * one abstract class. The base constructor stores size, format and color space, then calls
 * CreateTexture so each subclass can allocate its resources. UpdateTextureCPU writes straight into
 * a Texture2D. UpdateTextureCPUShadow gathers writes in a Color array and uploads it whole.
 * UpdateTextureGPU queues pixel updates and scatters them into a RenderTexture with a compute
 * shader. Create returns the plain CPU variant.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using Seltalia.Client;
using System;

/// <summary>
/// Texture that can be updated with textures that where not created as such
/// </summary>
public abstract class UpdateTexture : IDisposable {
	public readonly string name;
	public readonly int width; 
	public readonly int height; 
	public readonly TextureFormat format;
	public readonly bool linear;

	abstract public void SetTexel (int x, int y, Color color);
	abstract public void SetTexels (int x, int y, int width, int height, Color[] colors);
	abstract public void Apply ();

	abstract protected void CreateTexture ();

	abstract public void Dispose ();

	abstract public Texture Texture { get; }

	public UpdateTexture (string name, int width, int height, TextureFormat format, bool linear)
	{
		this.name = name;
		this.width = width;
		this.height = height;
		this.format = format;
		this.linear = linear;
		// Runs before the subclass constructor body, so any state that CreateTexture needs must be
		// set inside it. Field initializers have already run at this point.
		CreateTexture();
	}

	static public UpdateTexture Create (string name, int width, int height, TextureFormat format, bool linear = false)
	{
		return new UpdateTextureCPU (name, width, height, format, linear);
	}


}

public class UpdateTextureCPU : UpdateTexture {
	Texture2D texture;

	public UpdateTextureCPU (string name, int width, int height, TextureFormat format, bool linear) : base (name, width, height, format, linear)
	{
	}

	public override void Dispose ()
	{
		texture.DestroyCorrectly();
		texture = null;
	}

	override public Texture Texture { get { return texture; } }

	override public void SetTexel (int x, int y, Color color)
	{
		texture.SetPixel (x, y, color);
	}

	override public void SetTexels (int x, int y, int width, int height, Color[] colors)
	{
		texture.SetPixels (x, y, width, height, colors);
	}

	override public void Apply ()
	{
		texture.Apply();
	}

	override protected void CreateTexture ()
	{
		texture = new Texture2D(width, height, format, false, linear);
		texture.name = !string.IsNullOrEmpty(name) ? name : "UpdateTextureCPU";
		texture.SetHideFlags(GoodHideFlags.DontSave);
	}
}

/// CPU version that keeps a shadow copy of the pixels
public class UpdateTextureCPUShadow : UpdateTexture 
{
	Texture2D texture;
	Color[] shadow;

	public UpdateTextureCPUShadow (string name, int width, int height, TextureFormat format, bool linear) : base (name, width, height, format, linear)
	{
	}
	
	public override void Dispose ()
	{
		texture.DestroyCorrectly();
		texture = null;
		shadow = null;
	}


	override public Texture Texture { get { return texture; } }

	override public void SetTexel (int x, int y, Color color)
	{
		// The shadow is row-major: pixel (x, y) is at index y * width + x. Nothing reaches the
		// texture until Apply.
		shadow[y * width + x] = color;
	}
	
	override public void SetTexels (int x, int y, int width, int height, Color[] colors)
	{
		// Here width is the block width and this.width is the texture width. Each block row is
		// copied as one run. Example: texture width 8 and a 3 by 2 block at (2, 1) copy 3 colors
		// to index 10, then 3 more to index 18.
		int dim = 1;
		int dstLength = width * dim;
		int srcPitch = this.width * dim;

		int srcOffset = 0;
		int dstOffset = (y * this.width + x) * dim;
		for (int yl = 0; yl < height; yl++) {
			Array.Copy(colors, srcOffset, shadow, dstOffset, dstLength);
			srcOffset += dstLength;
			dstOffset += srcPitch;
		}
	}
	
	override public void Apply ()
	{
		// Uploads the entire shadow each time.
		texture.SetPixels (shadow);
		texture.Apply ();
	}
	
	override protected void CreateTexture ()
	{
		texture = new Texture2D(width, height, format, false, linear);
		texture.name = !string.IsNullOrEmpty(name) ? name : "UpdateTextureCPUShadow";
		texture.SetHideFlags(GoodHideFlags.DontSave);
		shadow = new Color[width * height];
	}
}

/// <summary>
/// GPU version.
/// This uses a compute shader to update textures 
/// </summary>
public class UpdateTextureGPU : UpdateTexture 
{
	/// <summary>
	/// Two ints and four floats make 24 bytes, and Marshal.SizeOf uses this as the ComputeBuffer
	/// stride.
	/// </summary>
	struct PixelUpdate
	{
		public int x;
		public int y;
		public float r;
		public float g;
		public float b;
		public float a;
	}

	/// <summary>
	/// Dispatch runs one group per 64 queued updates. The buffer size is kept a multiple of 64.
	/// </summary>
	const int worksize = 64;
	int updateBufferSize = 1024 * 4;
	int updateBufferPosition = 0;
	PixelUpdate[] updateBuffer;
	ComputeBuffer buffer;
	ComputeShader cs;
	int kernel;
	RenderTexture texture;

	public UpdateTextureGPU (string name, int width, int height, TextureFormat format, bool linear) : base (name, width, height, format, linear)
	{
	}

	override public Texture Texture { get { return texture; } }

	override public void Dispose ()
	{
		cs.DestroyCorrectly();
		cs = null;
		texture.DestroyCorrectly();
		texture = null;
		buffer.Release ();
		buffer = null;
	}

	RenderTextureFormat GetRTFormat ()
	{
		switch (format) {
		case TextureFormat.RGBA32:
		case TextureFormat.ARGB32:
			return RenderTextureFormat.ARGB32;
		case TextureFormat.RGBAHalf:
			return RenderTextureFormat.ARGBHalf;
		case TextureFormat.RGBAFloat:
			return RenderTextureFormat.ARGBFloat;
		default:
			throw new NotImplementedException(string.Format("GetRTFormat not implemented for '{0}'", format.ToString()));
		}
	}

	override protected void CreateTexture ()
	{
		int pixelCount = width * height;

		// using a update buffer that isn't resized is good
		updateBufferSize = Math.Max (1024 * 4, pixelCount / 20); // for start it's about 5%
		// align to worksize
		updateBufferSize = worksize * (1 + updateBufferSize / worksize);
		// Example: 1024 x 1024 gives 52428, aligned to 64 * 820 = 52480. The 4096 minimum becomes
		// 4160, because the alignment always adds one more group.
		updateBufferPosition = 0;


		buffer = new ComputeBuffer(updateBufferSize, Marshal.SizeOf(typeof(PixelUpdate)));
		updateBuffer = new PixelUpdate[updateBufferSize];

		texture = new RenderTexture(width, height, 0, GetRTFormat(), linear ? RenderTextureReadWrite.Linear : RenderTextureReadWrite.sRGB);
		// A compute shader can write into the RenderTexture only with random write enabled, and
		// the flag must be set before Create.
		texture.enableRandomWrite = true;
		texture.Create();

		cs = UnityEngine.Object.Instantiate(Resources.Load<ComputeShader>("ComputeShader/TextureUpdater"));
		kernel = cs.FindKernel("UpdateTexture");
		cs.SetBuffer(kernel, "updates", buffer);
		cs.SetTexture(kernel, "toUpdate", texture);
	}

	override public void SetTexel (int x, int y, Color color)
	{
		// A full queue is flushed first, so any number of writes can be queued between Apply
		// calls.
		if (updateBufferPosition >= updateBufferSize) 
		{
			Apply();
		}

		updateBuffer[updateBufferPosition++] = 
			new PixelUpdate()
			{
				x = x,
				y = y,
				r = color.r,
				g = color.g,
				b = color.b,
				a = color.a
			};
	}

	override public void SetTexels (int x, int y, int width, int height, Color[] colors)
	{
		int xMax = x + width, yMax = y + height;
		int idx = 0;
		for (int yl = y; yl < yMax; yl++)
		{
			for (int xl = x; xl < xMax; xl++)
			{
				// Reads colors row-major, using the block width as the pitch.
				SetTexel(xl, yl, colors[idx++]);
			}
		}
	}

	override public void Apply ()
	{
		if (updateBufferPosition == 0)
			return;
		// fill the remaining space to align to worksize
		int toFill = worksize - (updateBufferPosition % worksize);
		// toFill equals worksize when the queue is already aligned, so no padding is added then.
		// Otherwise copies of entry 0 fill the gap and rewrite that pixel with the same color.
		// Example: 100 queued updates get 28 copies, giving 128 and 2 groups. Because the buffer
		// size is a multiple of 64, the padding never overruns it.
		if (toFill < worksize) 
		{
			while (toFill-- > 0) 
			{
				updateBuffer[updateBufferPosition++] = updateBuffer[0];
			}
		}
		buffer.SetData(updateBuffer);
		cs.Dispatch(kernel, updateBufferPosition / worksize, 1, 1);
		updateBufferPosition = 0;
	}
}
