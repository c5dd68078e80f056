// Stand-in for the Edelweiss decal system (Edelweiss.DecalSystem): decal components keep their settings; no decal
// mesh is projected.
namespace Edelweiss.DecalSystem
{
	using UnityEngine;

	public enum MeshMinimizerMode
	{
		None,
		RemoveDependentChildren
	}

	public class DS_Decals : MonoBehaviour
	{
		public Material CurrentMaterial;
		public bool CastShadows = true;
		public bool ReceiveShadows = true;
		public MeshMinimizerMode CurrentMeshMinimizerMode;
	}

	public class DS_DecalProjector : MonoBehaviour
	{
		public float meshOffset;
		public bool affectMeshes = true;
		public bool affectTerrains;
		public bool useTerrainDensity;
	}
}
