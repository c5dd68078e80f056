/*
 * Unity component that holds a SharedWalkableArea, forwards queries and edits to it, and converts
 * Vector3 input to Pos first. In edit mode as well as play mode, CreateMesh builds one child
 * GameObject per polygon with a flat mesh at heightInEditor, tinted by that polygon's walkability
 * type. DestroyMesh tears that geometry down again, and disabling the component does so too. The
 * polygon data lives only in the serialized area field, so the visualization can be rebuilt from
 * it at any time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client {

	[ExecuteInEditMode]
	public class ClientWalkableArea : MonoBehaviour {

		/// <summary>
		/// Name prefix for the temporary visualization objects; the instance ID is appended so each
		/// component gets its own container name.
		/// </summary>
		private const string DEBUG_GEOMETRY = "Walkable Area Visualization";

		/// <summary>
		/// Y coordinate given to every vertex of the visualization mesh.
		/// </summary>
		[SerializeField]
		public float heightInEditor;

		/// <summary>
		/// Not serialized, so it is null after a reload and the visualization exists only after
		/// CreateMesh runs again.
		/// </summary>
		[NonSerialized]
		private GameObject meshContainer;

		/// <summary>
		/// Channels are written as 0–255 values divided by 255; the low alpha keeps the overlay
		/// translucent.
		/// </summary>
		[SerializeField]
		public Color walkableColor = new Color(50f / 255f, 0f, 255f / 255f, 15f / 255f);

		[SerializeField]
		public Color unwalkableColor = new Color(255f / 255f, 0f, 0f, 60f / 255f);

		[SerializeField]
		public Color unwalkableNotOccludingColor = new Color(204f / 255f, 0.5f, 0f, 60f / 255f);

		[SerializeField]
		public Color unwalkableOccludingColor = new Color(255f / 255f, 0f, 0f, 60f / 255f);

		[SerializeField]
		private SharedWalkableArea area = new SharedWalkableArea();

		void OnDisable() {
			DestroyMesh();
		}

		// ########## queries ##########

		public bool IsWalkable( Vector3 point )
		{
			return area.IsWalkable(point.ToPos());
		}

		public bool IsWalkable( Pos point )
		{
			return area.IsWalkable(point);
		}

		public bool IsOccluding(Vector3 point)
		{
			return area.IsOccluding(point.ToPos());
		}

		public bool IsOccluding(Pos point)
		{
			return area.IsOccluding(point);
		}

		public bool IsAreaWalkable( int index )
		{
			return area.IsAreaWalkable(index);
		}

		// ########## modification ##########

		public void Add( Polygon polygon )
		{
			area.Add(polygon);
		}

		/// <summary>
		/// Each Vector3 is reduced to a Pos before a new polygon is built; the shared area marks
		/// the new polygon Walkable.
		/// </summary>
		public void Add( List<Vector3> points )
		{
			List<Pos> polyPoints = new List<Pos>();
			for( int i = 0; i < points.Count; i++ )
			{
				polyPoints.Add(points[i].ToPos());
			}
			area.Add(polyPoints);
		}

		/// <summary>
		/// The hole is added to every existing polygon, not to one chosen polygon.
		/// </summary>
		public void AddHole( List<Vector3> hole )
		{
			List<Pos> holePoints = new List<Pos>();
			for( int i = 0; i < hole.Count; i++ )
			{
				holePoints.Add(hole[i].ToPos());
			}
			area.AddHole(holePoints);
		}

		public void Clear( )
		{
			area.Clear();
		}

		public int Count {
			get { return area.Count; }
		}

		public Polygon this [ int i ] {
			get { return area[i]; }
		}

		public IEnumerable<Pos> AllPoints()
		{
			return area.AllPoints();
		}

		public List<Polygon> GetPolygonsCopy()
		{
			return area.GetPolygonsCopy();
		}

		public List<bool> GetWalkableCopy()
		{
			return area.GetWalkableCopy();
		}

		public List<SharedWalkableArea.WalkabilityType> GetWalkableInfoCopy()
		{
			return area.GetWalkableInfoCopy();
		}

		public int FindAreaContaining( Pos point )
		{
			return area.FindAreaContaining(point);
		}

		public void SetWalkability( int index, bool w )
		{
			area.SetWalkability(index, w);
		}

		public void SetWalkability( int index, SharedWalkableArea.WalkabilityType w )
		{
			area.SetWalkability(index, w);
		}

		public void SwitchWalkability( int index )
		{
			area.SwitchWalkability(index);
		}

		// ########## rendering ##########

		public void CreateMesh()
		{
			// Any earlier visualization is removed first, so repeated calls replace geometry
			// rather than stack it.
			if (meshContainer != null)
				DestroyMesh();
			meshContainer = GameObjectUtil.CreateTemp(DEBUG_GEOMETRY + " " + GetInstanceID());
			// Objects on the Ignore Raycast layer are skipped by Unity's default raycasts.
			meshContainer.layer = (int)ConstantsClient.Layers.IgnoreRaycast;
			int[] triangles = null;
			for( int i = 0; i < area.Count; i++ )
			{
				GameObject areaObject = new GameObject("Area " + i);
				areaObject.MakeTemp(DEBUG_GEOMETRY + " " + GetInstanceID());
				MeshRenderer renderer = areaObject.AddComponent<MeshRenderer>();
				renderer.castShadows = false;
				renderer.receiveShadows = false;
				// The material is cloned per area so setting its color changes neither the loaded
				// asset nor the other areas.
				renderer.sharedMaterial = ((Material)Resources.Load("Materials/FieldOfView", typeof(Material))).Clone();
				renderer.sharedMaterial.SetHideFlags(GoodHideFlags.HideAndDontSave);
				switch( area.GetWalkability(i) )
				{
				case SharedWalkableArea.WalkabilityType.Walkable:
					renderer.sharedMaterial.color = walkableColor;
					break;
				case SharedWalkableArea.WalkabilityType.NotWalkableAndNotOccluding:
					renderer.sharedMaterial.color = unwalkableNotOccludingColor;
					break;
				case SharedWalkableArea.WalkabilityType.NotWalkableAndOccluding:
					renderer.sharedMaterial.color = unwalkableOccludingColor;
					break;
				}
				Pos[] points = area[i].GetVertexArray();
				Vector3[] vertices = new Vector3[points.Length];
				for( int j = 0; j < points.Length; j++ )
					vertices[j] = points[j].ToVector3(heightInEditor);
				Mesh mesh = new Mesh();
				mesh.vertices = vertices;
				try
				{
					// Triangulate fills triangles with indices into the vertex array built above;
					// if it throws, the error is logged and DestroyMesh removes the whole
					// visualization.
					area[i].Triangulate(out triangles);
					mesh.triangles = triangles;
					MeshFilter filter = areaObject.AddComponent<MeshFilter>();
					filter.sharedMesh = mesh;
				}
				catch( Exception e )
				{
					LoggingBase<UnityEngine.Object>.Error(Utils.ModifyMessage(e, "Error in Triangulation:\n", null));
					DestroyMesh();
				}
			}
		}

		public void DestroyMesh()
		{
			if (meshContainer == null)
				return;

			// Children are walked from the last index down so destroying one never shifts a child
			// not yet visited. Each mesh is destroyed separately because destroying a GameObject
			// does not destroy a Mesh assigned to its filter, and DestroyImmediate is used because
			// this also runs in edit mode.
			for( int i = meshContainer.transform.childCount - 1; i >= 0; i-- )
			{
				GameObject areaObject = meshContainer.transform.GetChild(i).gameObject;
				MeshFilter meshFilter = areaObject.GetComponent<MeshFilter>();
				if( meshFilter != null )
				{
					Mesh mesh = meshFilter.sharedMesh;
					if( mesh != null )
						DestroyImmediate(mesh);
				}
				DestroyImmediate(areaObject);
			}
			DestroyImmediate(meshContainer);
		}

		public void MigrateToNew()
		{
			area.MigrateToNew();
		}

	}
}
