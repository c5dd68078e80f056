// Stand-in for the Unity engine (Graphics, GL, Gizmos, RenderSettings, GeometryUtility, compute, culling
// groups, command buffers): they keep what is set on them and draw, dispatch or cull nothing.
using System;

namespace UnityEngine
{
	public struct RenderBuffer
	{
	}

	public sealed class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
		{
		}

		public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets)
		{
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties = null)
		{
		}

		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
		{
		}

		public static void SetRenderTarget(RenderTexture rt)
		{
			RenderTexture.active = rt;
		}

		public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer)
		{
		}
	}

	public sealed class GL
	{
		public const int TRIANGLES = 4;
		public const int QUADS = 7;

		public static bool sRGBWrite { get; set; }

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}

		public static void LoadOrtho()
		{
		}

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void MultiTexCoord2(int unit, float x, float y)
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}
	}

	public sealed class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}

		public static void DrawIcon(Vector3 center, string name, bool allowScaling)
		{
		}
	}

	public sealed class RenderSettings : Object
	{
		public static Color ambientLight { get; set; }
	}

	public sealed class GeometryUtility
	{
		// The six planes (left, right, bottom, top, near, far) of the camera's view, facing inwards.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			float n = camera.nearClipPlane, f = camera.farClipPlane;
			Vector3 inside = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, (n + f) * 0.5f));
			Vector3 n00 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, n)), n11 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, n));
			Vector3 n01 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, n)), n10 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, n));
			Vector3 f00 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, f)), f11 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, f));
			Vector3 f01 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, f)), f10 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, f));
			return new[]
			{
				Inward(n00, n01, f00, inside),
				Inward(n10, n11, f10, inside),
				Inward(n00, n10, f00, inside),
				Inward(n01, n11, f01, inside),
				Inward(n00, n10, n01, inside),
				Inward(f00, f10, f01, inside)
			};
		}

		static Plane Inward(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
		{
			Vector3 normal = Vector3.Cross(b - a, c - a).normalized;
			if (Vector3.Dot(normal, inside - a) < 0f)
			{
				normal = -normal;
			}
			return new Plane(normal, a);
		}
	}

	public sealed class ComputeShader : Object
	{
		/// <summary>
		/// Every name gives kernel 0 in this stub, even one the shader lacks; Unity gives each
		/// kernel of the shader its own index.
		/// </summary>
		public int FindKernel(string name)
		{
			return 0;
		}

		public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer)
		{
		}

		public void SetTexture(int kernelIndex, string name, Texture texture)
		{
		}

		/// <summary>
		/// Nothing runs, so buffers and textures bound to the kernel keep their contents; in Unity
		/// the kernel runs on the GPU over the given thread groups.
		/// </summary>
		public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
		{
		}
	}

	public sealed class ComputeBuffer : IDisposable
	{
		Array data;

		public ComputeBuffer(int count, int stride)
		{
			this.count = count;
			this.stride = stride;
		}

		public int count { get; private set; }

		public int stride { get; private set; }

		public void SetData(Array data)
		{
			this.data = (Array)data.Clone();
		}

		public void Release()
		{
			data = null;
		}

		public void Dispose()
		{
			Release();
		}
	}

	public struct BoundingSphere
	{
		public Vector3 position;
		public float radius;

		public BoundingSphere(Vector3 pos, float rad)
		{
			position = pos;
			radius = rad;
		}

		public BoundingSphere(Vector4 packedSphere)
		{
			position = new Vector3(packedSphere.x, packedSphere.y, packedSphere.z);
			radius = packedSphere.w;
		}
	}

	public struct CullingGroupEvent
	{
		public int index { get; internal set; }

		public bool isVisible { get; internal set; }
	}

	// Nothing is rendered, so a culling group never reports a change of state.
	public class CullingGroup : IDisposable
	{
		BoundingSphere[] spheres;
		int sphereCount;
		Transform distanceReference;
		float[] distances;

		public delegate void StateChanged(CullingGroupEvent sphere);

		public StateChanged onStateChanged;

		public bool enabled { get; set; }

		public Camera targetCamera { get; set; }

		public void SetBoundingSpheres(BoundingSphere[] array)
		{
			spheres = array;
		}

		public void SetBoundingSphereCount(int count)
		{
			sphereCount = count;
		}

		public void EraseSwapBack(int index)
		{
			sphereCount--;
			spheres[index] = spheres[sphereCount];
		}

		public void SetDistanceReferencePoint(Transform transform)
		{
			distanceReference = transform;
		}

		public void SetBoundingDistances(float[] distances)
		{
			this.distances = distances;
		}

		public void Dispose()
		{
			spheres = null;
			onStateChanged = null;
		}
	}
}

namespace UnityEngine.Rendering
{
	public class CommandBuffer : IDisposable
	{
		public string name { get; set; }

		public void Clear()
		{
		}

		public void Dispose()
		{
		}
	}
}
