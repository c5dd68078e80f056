// Stand-in for the Unity engine (renderer components, MeshFilter): they keep their meshes, materials and
// settings and draw nothing. As in the engine, reading material or materials gives the renderer its own
// copies of the shared materials.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		bool instanced;

		public bool enabled { get; set; } = true;

		public bool castShadows { get; set; } = true;

		public bool receiveShadows { get; set; } = true;

		// Nothing is drawn, so nothing is ever seen by a camera.
		public bool isVisible
		{
			get { return false; }
		}

		public Bounds bounds
		{
			get
			{
				// The mesh comes only from a MeshFilter, so a SkinnedMeshRenderer's own sharedMesh
				// is ignored. Without a filter, its bounds are a zero-size box at the transform
				// position, whereas Unity bounds the skinned mesh.
				var filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null)
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Bounds local = mesh.bounds;
				var world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					var corner = new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f);
					world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents, corner)));
				}
				return world;
			}
		}

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set
			{
				if (shared.Length == 0)
				{
					shared = new Material[1];
				}
				shared[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set
			{
				shared = value != null ? (Material[])value.Clone() : new Material[0];
				instanced = false;
			}
		}

		public Material material
		{
			get
			{
				InstantiateMaterials();
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				instanced = true;
			}
		}

		public Material[] materials
		{
			get
			{
				InstantiateMaterials();
				return sharedMaterials;
			}
			set
			{
				sharedMaterials = value;
				instanced = true;
			}
		}

		MaterialPropertyBlock block;

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			block = properties;
		}

		public void GetPropertyBlock(MaterialPropertyBlock dest)
		{
			dest.Clear();
			if (block != null)
			{
				block.CopyTo(dest);
			}
		}

		void InstantiateMaterials()
		{
			if (instanced)
			{
				return;
			}
			for (int i = 0; i < shared.Length; i++)
			{
				if (shared[i] != null)
				{
					shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
				}
			}
			instanced = true;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh meshInstance;

		public Mesh sharedMesh { get; set; }

		// As in the engine, reading mesh gives this filter its own copy of the shared mesh.
		public Mesh mesh
		{
			get
			{
				if (meshInstance == null || meshInstance != sharedMesh)
				{
					if (sharedMesh == null)
					{
						return null;
					}
					meshInstance = sharedMesh.Copy();
					sharedMesh = meshInstance;
				}
				return meshInstance;
			}
			set
			{
				sharedMesh = value;
				meshInstance = value;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		public Transform rootBone { get; set; }

		public Transform[] bones { get; set; } = new Transform[0];
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] positions = new Vector3[0];

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref positions, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			positions[index] = position;
		}
	}
}
