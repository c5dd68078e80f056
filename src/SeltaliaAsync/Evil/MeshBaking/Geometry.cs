// Stand-in for the renderer's mesh baking: the thread-safe math and 2D mesh types it bakes with.
// They hold their values; cutting leaves a mesh as it is.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Three floats with component-wise addition, subtraction and scaling. X and Z are the ground
/// plane, and Y is height.
/// </summary>
[Serializable]
public struct float3
{
	public float x, y, z;

	public float3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public static float3 operator +(float3 a, float3 b)
	{
		return new float3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static float3 operator -(float3 a, float3 b)
	{
		return new float3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static float3 operator *(float3 a, float f)
	{
		return new float3(a.x * f, a.y * f, a.z * f);
	}

	/// <summary>
	/// Drops the height, so (1, 5, 2) becomes the ground position (1, 2).
	/// </summary>
	public Pos ToPos()
	{
		return new Pos(x, z);
	}

	public Vector3 ToUnity()
	{
		return new Vector3(x, y, z);
	}
}

[Serializable]
public struct float4
{
	public float x, y, z, w;

	public float4(float x, float y, float z, float w)
	{
		this.x = x;
		this.y = y;
		this.z = z;
		this.w = w;
	}

	public static float4 operator +(float4 a, float4 b)
	{
		return new float4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
	}

	public static float4 operator *(float4 a, float f)
	{
		return new float4(a.x * f, a.y * f, a.z * f, a.w * f);
	}
}

[Serializable]
public struct rfBounds
{
	public float3 min, max;

	/// <summary>
	/// Half the size goes to each side of the centre: centre (0, 0, 0) and size (2, 4, 6) give min
	/// (-1, -2, -3) and max (1, 2, 3).
	/// </summary>
	public rfBounds(float3 center, float3 size)
	{
		min = center - size * 0.5f;
		max = center + size * 0.5f;
	}

	public float3 center
	{
		get { return (min + max) * 0.5f; }
	}

	public float3 size
	{
		get { return max - min; }
	}

	/// <summary>
	/// Grows the box on each axis just enough to contain p. Starting from Nothingness, the first
	/// point makes a zero-size box at that point.
	/// </summary>
	public void Extend(float3 p)
	{
		min = new float3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
		max = new float3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
	}

	/// <summary>
	/// Adds the two opposite corners of the axis-aligned cube around the sphere, so the whole
	/// sphere lies inside the box.
	/// </summary>
	public void Extend(rfSphere s)
	{
		var r = new float3(s.radius, s.radius, s.radius);
		Extend(s.center - r);
		Extend(s.center + r);
	}

	/// <summary>
	/// The box around the transformed corners.
	/// </summary>
	public rfBounds Transformed(float4x4 transform)
	{
		// Starting from Nothingness lets the first transformed corner set both min and max.
		var result = Nothingness;
		for (int i = 0; i < 8; i++)
		{
			// Bits 0, 1 and 2 of i pick min or max for x, y and z, so the loop visits all eight
			// corners. For example, i = 5 (binary 101) gives (max.x, min.y, max.z).
			var corner = new float3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
			// MultiplyPoint3x4 applies rotation, scale and translation without a perspective
			// divide, and the result is converted back to float3.
			result.Extend(transform.value.MultiplyPoint3x4(corner.ToUnity()).Convert());
		}
		return result;
	}

	public float3 Closest(float3 p)
	{
		// Clamps each component into the box, so a point already inside comes back unchanged.
		return new float3(Math.Max(min.x, Math.Min(max.x, p.x)), Math.Max(min.y, Math.Min(max.y, p.y)), Math.Max(min.z, Math.Min(max.z, p.z)));
	}

	public rfSphere GetSphere()
	{
		var s = size;
		// The radius is half the box diagonal, so the sphere encloses the box. A size of (2, 2, 1)
		// has diagonal 3 and gives radius 1.5.
		return new rfSphere { center = center, radius = (float)Math.Sqrt(s.x * s.x + s.y * s.y + s.z * s.z) * 0.5f };
	}

	/// <summary>
	/// Min holds the largest floats and max the smallest, so any Extend replaces both. Until then,
	/// min.x &gt; max.x marks the box as empty.
	/// </summary>
	public static readonly rfBounds Nothingness = new rfBounds { min = new float3(float.MaxValue, float.MaxValue, float.MaxValue), max = new float3(float.MinValue, float.MinValue, float.MinValue) };
	/// <summary>
	/// A zero-size box placed at 1e9 on every axis.
	/// </summary>
	public static readonly rfBounds FarAway = new rfBounds { min = new float3(1e9f, 1e9f, 1e9f), max = new float3(1e9f, 1e9f, 1e9f) };
}

[Serializable]
public struct rfBounds2D
{
	public Pos min, max;

	public bool Contains(Pos p)
	{
		// Inclusive on both edges, so points on the border count as inside.
		return p.X >= min.X && p.Z >= min.Z && p.X <= max.X && p.Z <= max.Z;
	}
}

[Serializable]
public struct rfCircle
{
	public Pos center;
	public float radius;

	public bool Contains(Pos p)
	{
		float dx = p.X - center.X, dz = p.Z - center.Z;
		// Compares squared distances, which avoids a square root. A point exactly on the circle
		// counts as inside.
		return dx * dx + dz * dz <= radius * radius;
	}
}

[Serializable]
public struct rfPlane
{
	public float3 normal;
	public float distance;
}

/// <summary>
/// A transform matrix in the bakers' form.
/// </summary>
public struct float4x4
{
	/// <summary>
	/// Wraps a Unity matrix; Transformed reads it through value.
	/// </summary>
	public Matrix4x4 value;
}

[Serializable]
public struct rfSphere
{
	public float3 center;
	public float radius;
}

public class rfEdge
{
	public float3 start, end;
}

public struct rfEdge2D
{
	public Pos start, end;
}

public static class UnityToRf
{
	public static float3 Convert(Vector3 v)
	{
		return new float3(v.x, v.y, v.z);
	}

	public static Pos Convert(Vector2 v)
	{
		return new Pos(v.x, v.y);
	}

	public static float4 Convert(Vector4 v)
	{
		return new float4(v.x, v.y, v.z, v.w);
	}

	/// <summary>
	/// Copies the normal and distance of each plane in order. An empty array gives an empty result.
	/// </summary>
	public static rfPlane[] Convert(Plane[] planes)
	{
		var result = new rfPlane[planes.Length];
		for (int i = 0; i < planes.Length; i++)
		{
			result[i] = new rfPlane { normal = Convert(planes[i].normal), distance = planes[i].distance };
		}
		return result;
	}
}

public static class RfToUnity
{
	public static Vector3 Convert(float3 v)
	{
		return new Vector3(v.x, v.y, v.z);
	}
}

/// <summary>
/// Extension forms of the conversions, so that v.Convert() picks the overload from the type of v.
/// </summary>
public static class RfConvertExtensions
{
	public static float3 Convert(this Vector3 v)
	{
		return UnityToRf.Convert(v);
	}

	public static Pos Convert(this Vector2 v)
	{
		return UnityToRf.Convert(v);
	}

	public static float4 Convert(this Vector4 v)
	{
		return UnityToRf.Convert(v);
	}

	public static Vector3 Convert(this float3 v)
	{
		return RfToUnity.Convert(v);
	}

	public static Vector4 Convert(this float4 v)
	{
		return new Vector4(v.x, v.y, v.z, v.w);
	}

	/// <summary>
	/// The Z of a Pos becomes Vector2.y, which is the inverse of Convert(Vector2).
	/// </summary>
	public static Vector2 Convert(this Pos v)
	{
		return new Vector2(v.X, v.Z);
	}

	public static float4x4 Convert(this Matrix4x4 m)
	{
		return new float4x4 { value = m };
	}

	public static rfBounds Convert(this Bounds b)
	{
		return new rfBounds(b.center.Convert(), b.size.Convert());
	}

	/// <summary>
	/// World bounds of all renderers below the object; an empty box at its position without any.
	/// </summary>
	public static rfBounds GetBounds(this GameObject go)
	{
		var result = rfBounds.Nothingness;
		// Passing true includes renderers on inactive children.
		foreach (var r in go.GetComponentsInChildren<Renderer>(true))
		{
			var b = r.bounds.Convert();
			result.Extend(b.min);
			result.Extend(b.max);
		}
		// This is only still true when no renderer extended the box.
		if (result.min.x > result.max.x)
		{
			var p = go.transform.position.Convert();
			result = new rfBounds(p, new float3());
		}
		return result;
	}
}

public static class Swizzle
{
	public static Vector2 XZ(Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector3 XZY(Vector3 v)
	{
		return new Vector3(v.x, v.z, v.y);
	}
}

namespace SeltaliaAsync.Evil
{
	/// <summary>
	/// Vertex data carried along a 2D mesh and blended when triangles are split.
	/// </summary>
	public interface ILerpData<T>
	{
		/// <summary>
		/// Adds weight times right onto this value. Triangle splitting uses it to blend vertex
		/// data.
		/// </summary>
		void AddWeighted(T right, float weight);
	}

	/// <summary>
	/// Vertex data read from a mesh vertex.
	/// </summary>
	public interface IFetchVertex
	{
		void FetchVertex(MeshBaking.AsyncMesh mesh, int index);
	}

	/// <summary>
	/// Carries no data. Both methods do nothing, so meshes of this type keep positions only.
	/// </summary>
	public struct V2DEmpty : ILerpData<V2DEmpty>, IFetchVertex
	{
		public void AddWeighted(V2DEmpty right, float weight)
		{
		}

		public void FetchVertex(MeshBaking.AsyncMesh mesh, int index)
		{
		}
	}

	/// <summary>
	/// A vertex on the ground plane with its cargo.
	/// </summary>
	public struct V2D<T> where T : ILerpData<T>
	{
		public Pos pos;
		public T cargo;
	}

	public struct Triangle<T> where T : ILerpData<T>
	{
		public V2D<T> v0, v1, v2;

		public V2D<T> this[int i]
		{
			// Any index other than 0 or 1 returns v2.
			get { return i == 0 ? v0 : i == 1 ? v1 : v2; }
		}

		public float Area
		{
			// Half the absolute cross product of two edges, independent of winding. For (0,0),
			// (2,0), (0,2): |2·2 − 0·0|·0.5 = 2.
			get { return Math.Abs((v1.pos.X - v0.pos.X) * (v2.pos.Z - v0.pos.Z) - (v2.pos.X - v0.pos.X) * (v1.pos.Z - v0.pos.Z)) * 0.5f; }
		}
	}

	/// <summary>
	/// Triangles on the ground plane (X/Z).
	/// </summary>
	public class TriangleMesh2D<T> where T : ILerpData<T>
	{
		public List<Triangle<T>> triangles = new List<Triangle<T>>();

		public TriangleMesh2D()
		{
		}

		/// <summary>
		/// The triangles of the mesh's first submesh, flattened onto the ground plane.
		/// </summary>
		public TriangleMesh2D(MeshBaking.AsyncMesh mesh)
		{
			// A mesh without submeshes gives an empty triangle list.
			if (mesh.SubMeshCount == 0) return;
			// Only complete index triples are read; one or two trailing indices are ignored.
			for (int i = 0; i + 2 < mesh.GetIndexCount(0); i += 3)
			{
				triangles.Add(new Triangle<T>
				{
					v0 = Vertex(mesh, mesh.GetIndex(0, i)),
					v1 = Vertex(mesh, mesh.GetIndex(0, i + 1)),
					v2 = Vertex(mesh, mesh.GetIndex(0, i + 2)),
				});
			}
		}

		static V2D<T> Vertex(MeshBaking.AsyncMesh mesh, int index)
		{
			// The vertex height (y) is dropped; only x and z become the 2D position.
			var p = mesh.GetPosition(index);
			// T is only constrained to ILerpData<T>, so the IFetchVertex check has to be made at
			// run time. Boxing default(T) lets FetchVertex fill the boxed copy, and the cast back
			// to T unboxes that filled value.
			object cargo = default(T);
			var fetch = cargo as IFetchVertex;
			if (fetch != null)
			{
				fetch.FetchVertex(mesh, index);
				cargo = fetch;
			}
			return new V2D<T> { pos = new Pos(p.x, p.z), cargo = (T)cargo };
		}

		public int TriangleCount
		{
			get { return triangles.Count; }
		}

		public float Area
		{
			// Sums the per-triangle areas, so overlapping triangles are counted twice.
			get
			{
				float area = 0;
				foreach (var t in triangles)
				{
					area += t.Area;
				}
				return area;
			}
		}

		public Triangle<T> GetTriangle(int index)
		{
			return triangles[index];
		}

		public void Add(Triangle<T> triangle)
		{
			triangles.Add(triangle);
		}

		public bool CollidesWith(Triangle<V2DEmpty> other)
		{
			foreach (var t in triangles)
			{
				// Stops at the first triangle that overlaps other.
				if (Overlap(t.v0.pos, t.v1.pos, t.v2.pos, other.v0.pos, other.v1.pos, other.v2.pos)) return true;
			}
			return false;
		}

		public bool CollidesWith(TriangleMesh2D<V2DEmpty> other)
		{
			foreach (var t in other.triangles)
			{
				if (CollidesWith(t)) return true;
			}
			return false;
		}

		/// <summary>
		/// Separating axis test of two triangles; touching counts as no overlap.
		/// </summary>
		static bool Overlap(Pos a0, Pos a1, Pos a2, Pos b0, Pos b1, Pos b2)
		{
			var a = new[] { a0, a1, a2 };
			var b = new[] { b0, b1, b2 };
			// Six candidate axes in total, one perpendicular to each edge of both triangles. If
			// any of them separates the triangles, they do not overlap.
			for (int side = 0; side < 2; side++)
			{
				var t = side == 0 ? a : b;
				for (int i = 0; i < 3; i++)
				{
					var p = t[i];
					var q = t[(i + 1) % 3];
					// (q.Z − p.Z, p.X − q.X) is the edge direction turned by 90 degrees. The test
					// does not depend on its length or on the winding.
					float nx = q.Z - p.Z, nz = p.X - q.X;
					float minA = float.MaxValue, maxA = float.MinValue, minB = float.MaxValue, maxB = float.MinValue;
					for (int k = 0; k < 3; k++)
					{
						float da = a[k].X * nx + a[k].Z * nz;
						float db = b[k].X * nx + b[k].Z * nz;
						minA = Math.Min(minA, da);
						maxA = Math.Max(maxA, da);
						minB = Math.Min(minB, db);
						maxB = Math.Max(maxB, db);
					}
					// Using <= means intervals that only touch also separate, so triangles sharing
					// an edge or a corner do not collide.
					if (maxA <= minB || maxB <= minA) return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Finds the triangle holding point; barycentric gets the weights of its corners.
		/// </summary>
		public bool IsPointInside(Pos point, out int triangle, out float3 barycentric)
		{
			// The first containing triangle wins, so a point on a shared edge goes to the lower
			// index.
			for (int i = 0; i < triangles.Count; i++)
			{
				var t = triangles[i];
				float d = (t.v1.pos.Z - t.v2.pos.Z) * (t.v0.pos.X - t.v2.pos.X) + (t.v2.pos.X - t.v1.pos.X) * (t.v0.pos.Z - t.v2.pos.Z);
				// Zero-area triangles would divide by zero and are skipped.
				if (d == 0) continue;
				// a, b and c are the weights of v0, v1 and v2. For v0 (0,0), v1 (1,0), v2 (0,1)
				// and point (0.25, 0.25): d = 1, a = 0.5, b = 0.25, c = 0.25.
				float a = ((t.v1.pos.Z - t.v2.pos.Z) * (point.X - t.v2.pos.X) + (t.v2.pos.X - t.v1.pos.X) * (point.Z - t.v2.pos.Z)) / d;
				float b = ((t.v2.pos.Z - t.v0.pos.Z) * (point.X - t.v2.pos.X) + (t.v0.pos.X - t.v2.pos.X) * (point.Z - t.v2.pos.Z)) / d;
				float c = 1 - a - b;
				// Zero weights are accepted, so points on edges and corners count as inside.
				if (a >= 0 && b >= 0 && c >= 0)
				{
					triangle = i;
					barycentric = new float3(a, b, c);
					return true;
				}
			}
			// When no triangle matches, triangle is -1 and the weights are all zero.
			triangle = -1;
			barycentric = new float3();
			return false;
		}
	}

	/// <summary>
	/// Would cut holes into a 2D mesh; the stand-in cuts nothing and hands the mesh back.
	/// </summary>
	public class TriangleCutter2D<T> where T : ILerpData<T>
	{
		readonly TriangleMesh2D<T> mesh;

		public TriangleCutter2D(TriangleMesh2D<T> mesh, Matrix4x4 transform)
		{
			// Keeps the given mesh by reference; GetResult returns this same instance.
			this.mesh = mesh;
		}

		public bool CutMesh(TriangleMesh2D<V2DEmpty> cutout, Matrix4x4 transform)
		{
			return false;
		}

		public TriangleMesh2D<T> GetResult()
		{
			return mesh;
		}
	}

	/// <summary>
	/// Would find the outline edges of a mesh; the stand-in finds none.
	/// </summary>
	public class EdgeExtractor
	{
		public readonly List<rfEdge> Edges = new List<rfEdge>();

		public EdgeExtractor(MeshBaking.AsyncMesh mesh)
		{
		}
	}

	/// <summary>
	/// A closed outline on the ground plane.
	/// </summary>
	public class rfShape2D
	{
		public enum ShapeState
		{
			Unknown,
			Open,
			AreaShape,
		}

		public readonly List<Pos> points = new List<Pos>();

		public ShapeState State { get; private set; }

		public void Analyze()
		{
			// Three or more points make an area shape; fewer make it Open. State stays Unknown
			// until Analyze runs.
			State = points.Count >= 3 ? ShapeState.AreaShape : ShapeState.Open;
		}

		/// <summary>
		/// Fans the outline into triangles from its first point.
		/// </summary>
		public TriangleMesh2D<V2DEmpty> TriangulateXZ()
		{
			var mesh = new TriangleMesh2D<V2DEmpty>();
			// Fans from point 0, so n points give n − 2 triangles. For five points these are
			// (0,1,2), (0,2,3) and (0,3,4); with fewer than three points the mesh is empty.
			for (int i = 1; i + 1 < points.Count; i++)
			{
				mesh.Add(new Triangle<V2DEmpty>
				{
					v0 = new V2D<V2DEmpty> { pos = points[0] },
					v1 = new V2D<V2DEmpty> { pos = points[i] },
					v2 = new V2D<V2DEmpty> { pos = points[i + 1] },
				});
			}
			return mesh;
		}
	}

	/// <summary>
	/// Would join edges into closed outlines; the stand-in returns none.
	/// </summary>
	public class ConcaveHull2D
	{
		public ConcaveHull2D(float maxDistFromEdge)
		{
		}

		public List<rfShape2D> ExtractClosedShapes(List<rfEdge2D> edges)
		{
			return new List<rfShape2D>();
		}
	}

	/// <summary>
	/// A light of a tile variation, relative to the tile.
	/// </summary>
	public struct TilingPointLight
	{
		public Pos position;
		public float range;
		public float intensity;
	}

	/// <summary>
	/// Seeded random numbers that can be used off the main thread.
	/// </summary>
	public class RandomMono
	{
		/// <summary>
		/// Seeded from the clock until Reinitialize sets a fixed seed, after which the same seed
		/// repeats the same sequence.
		/// </summary>
		System.Random random = new System.Random();

		public void Reinitialize(int seed)
		{
			random = new System.Random(seed);
		}

		public int Next(int max)
		{
			return random.Next(max);
		}

		/// <summary>
		/// As with System.Random, min is inclusive and max is exclusive.
		/// </summary>
		public int Next(int min, int max)
		{
			return random.Next(min, max);
		}

		public float NextFloat()
		{
			// Converts NextDouble's value in [0, 1) to float.
			return (float)random.NextDouble();
		}
	}
}
