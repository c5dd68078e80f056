/*
 * Builds a mesh of rotating quads with AsyncMesh.Builder and copies it into a ring of Unity
 * meshes, in edit mode and in play mode. OnEvilEnable sets up the filter, the renderer and the
 * ring, builds the mesh once and registers with UpdateAlwaysCaller. Each UpdateAlways rebuilds the
 * mesh when animated. It then uploads into the next ring slot while the filter shows an older one.
 * The public flags choose which builder and upload paths run.
 */
using SeltaliaAsync.Evil.MeshBaking;
using UnityEngine;
using Seltalia.Client;

[ExecuteInEditMode]
public class DynamicMeshTest : EvilBehaviour, IEvilUpdate, IUpdateAlwaysEditor
{
	[SerializeField]
	Material testMaterial;
	AsyncMesh testMesh;

	public int planeCount = 2;
	public bool clearMesh = false;
	public bool markDynamic = true;
	public bool keepIndex = true;
	public bool keepBuffers = true;
	public bool animated = true;
	public bool upload = true;
	public int frameBuffer = 3;

	Mesh[] unityMesh;
	int currentBuffer;
	MeshFilter filter;

	void IEvilUpdate.EvilUpdate()
	{
		if (Application.isPlaying)
		{
			bool updateView = true;
			UpdateAlways(ref updateView);
		}
	}

	void OnValidate()
	{
		if (null == unityMesh)
		{
			unityMesh = new Mesh[0];
		}

		// Rebuilds the ring whenever frameBuffer changes. The old meshes are destroyed first and
		// writing restarts at slot 0.
		if (unityMesh.Length != frameBuffer)
		{
			for (int i = 0; i < unityMesh.Length; i++)
			{
				DestroyImmediate(unityMesh[i]);
			}

			unityMesh = new Mesh[frameBuffer];
			for (int i = 0; i < unityMesh.Length; i++)
			{
				unityMesh[i] = new Mesh();
			}
			currentBuffer = 0;
		}
	}

	void UpdateMesh()
	{
		// At 4 vertices per plane, the cap of 16250 planes limits the mesh to 65000 vertices.
		int count = Mathf.Clamp(planeCount, 1, 16250);

		if (animated || null == testMesh)
		{
			AsyncMesh.Builder builder;
			if (keepBuffers)
			{
				builder = new AsyncMesh.Builder("detail test mesh", testMesh);
			}
			else
			{
				builder = new AsyncMesh.Builder("detail test mesh");
			}

			int vertCount = 4 * count;
			int indCount = 4 * 3 * count;

			// Spreads the planes over half a turn, and the whole set spins 36 degrees per second.
			// With 2 planes they sit 90 degrees apart.
			float ad = 180.0f / count;
			float baseA = Time.realtimeSinceStartup * 360.0f * 0.1f;

			builder.PrepareMesh(VertexData.Attribute.Position | VertexData.Attribute.Coord0, vertCount, 1);
			builder.PrepareIndexBuffer(0, indCount);
			for (int i = 0; i < count; i++)
			{
				Quaternion q = Quaternion.AngleAxis(ad * i + baseA, Vector3.up);
				int vind = i * 4;
				int vi = vind;
				builder.SetPosition(vi++, q * new Vector3(-0.5f, -0.5f, 0.0f));
				builder.SetPosition(vi++, q * new Vector3(0.5f, -0.5f, 0.0f));
				builder.SetPosition(vi++, q * new Vector3(0.5f, 0.5f, 0.0f));
				builder.SetPosition(vi++, q * new Vector3(-0.5f, 0.5f, 0.0f));

				int ii = i * 12;
				// Each quad gets twelve indices. The first six form two triangles, and the last
				// six list the same triangles with reversed winding, so the quad faces both
				// directions.
				builder.SetIndex(0, ii++, vind + 0);
				builder.SetIndex(0, ii++, vind + 1);
				builder.SetIndex(0, ii++, vind + 3); // normal
				builder.SetIndex(0, ii++, vind + 1);
				builder.SetIndex(0, ii++, vind + 2);
				builder.SetIndex(0, ii++, vind + 3);
				builder.SetIndex(0, ii++, vind + 3);
				builder.SetIndex(0, ii++, vind + 2);
				builder.SetIndex(0, ii++, vind + 1);
				builder.SetIndex(0, ii++, vind + 3); // inverted
				builder.SetIndex(0, ii++, vind + 1);
				builder.SetIndex(0, ii++, vind);
			}

			testMesh = builder.GetMesh();
		}

		if (upload)
		{
			currentBuffer = (currentBuffer + 1) % frameBuffer;
			var mesh = unityMesh[currentBuffer];

			// Shows the slot frameBuffer-1 steps behind the one being written, which is also the
			// next slot to be written. Example: frameBuffer 3 and currentBuffer 1 give -1 + 3 = 2.
			int renderBuffer = currentBuffer - (frameBuffer - 1);
			if (renderBuffer < 0)
			{
				renderBuffer += frameBuffer;
			}
			filter.mesh = unityMesh[renderBuffer];

			if (clearMesh)
			{
				mesh.Clear(true);
			}

			if (markDynamic)
			{
				// Resets the bounds to a unit box at the object's position before the dynamic
				// update.
				mesh.bounds = new Bounds(transform.position, Vector3.one);
				testMesh.UpdateDynamicUnityMesh("TEST", keepIndex, ref mesh);
			}
			else
			{
				testMesh.MoveToUnityMesh(ref mesh, "TEST");
			}
		}

	}

	protected override void OnEvilEnable()
	{
		base.OnEvilEnable();
		filter = gameObject.GetOrAddComponent<MeshFilter>();
		var render = gameObject.GetOrAddComponent<MeshRenderer>();

		filter.mesh = null;
		OnValidate();
		UpdateMesh();

		testMaterial = new Material(Shader.Find("Seltalia/Engine/Unlit/Color"));
		testMaterial.color = new Color(255, 0, 0);
		render.material = testMaterial;

		UpdateAlwaysCaller.Register(this);
	}

	protected override void OnEvilDisable()
	{
		UpdateAlwaysCaller.UnRegister(this);
		base.OnEvilDisable();
	}

	public void UpdateAlways(ref bool updateView)
	{
		Profiler.BeginSample("DynamicMeshTest Update");
		UpdateMesh();
		// Only an animated mesh asks for the view to be refreshed.
		if (animated)
			updateView = true;
		Profiler.EndSample();
	}

	EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
	{
		get { return _Debug_Updater; }
		set { _Debug_Updater = value; }
	}
}
