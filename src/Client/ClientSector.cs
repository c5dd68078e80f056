using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A sector of an outside terrain on the client: besides its border polygon and owner it knows
	/// how its ground looks (the painted FixedLayer, or evil while an evil player owns it) and
	/// fades from the old to the new look when the owner changes.
	/// </summary>
	[Serializable]
	public class ClientSector : Sector
	{
		/// <summary>Seconds the ground takes to change its look after a change of owner.</summary>
		public const float VisualStateDuration = 5f;

		[SerializeField]
		OutsideTerrain.PaintLayer fixedLayer = OutsideTerrain.PaintLayer.Good;

		[NonSerialized] TerrainSectors parentSectorList;
		[NonSerialized] bool typesInitialized;
		[NonSerialized] OutsideTerrain.PaintLayer currentType;
		[NonSerialized] OutsideTerrain.PaintLayer previousType;
		[NonSerialized] float visualState = 1f;

		/// <summary>Where the change of look starts from, and the farthest border distance seen from there.</summary>
		[NonSerialized] public Pos evilificationCenter;
		[NonSerialized] public float maxCenterBorderDistance;

		public ClientSector()
		{
			OwnerChanged += OnOwnerChangedVisual;
		}

		public ClientSector(Polygon polygon)
			: base(polygon)
		{
			OwnerChanged += OnOwnerChangedVisual;
		}

		/// <summary>The layer the ground shows when no evil player owns the sector.</summary>
		public OutsideTerrain.PaintLayer FixedLayer { get { return fixedLayer; } }

		public OutsideTerrain.PaintLayer CurrentType { get { InitTypes(); return currentType; } }
		public OutsideTerrain.PaintLayer PreviousType { get { InitTypes(); return previousType; } }

		/// <summary>0 shows the previous look, 1 the current one.</summary>
		public float VisualState { get { return visualState; } }

		public bool IsAnimating { get { return visualState < 1f; } }

		/// <summary>The centroid of the border polygon.</summary>
		public Pos center
		{
			get
			{
				var v = sector.GetVertexArray();
				float area = 0f, x = 0f, z = 0f;
				for (int i = 0, j = v.Length - 1; i < v.Length; j = i++)
				{
					float cross = v[j].X * v[i].Z - v[i].X * v[j].Z;
					area += cross;
					x += (v[j].X + v[i].X) * cross;
					z += (v[j].Z + v[i].Z) * cross;
				}
				if (Mathf.Abs(area) < 1e-6f)
				{
					var sum = Pos.Zero;
					foreach (var p in v)
						sum += p;
					return v.Length > 0 ? sum / v.Length : Pos.Zero;
				}
				return new Pos(x / (3f * area), z / (3f * area));
			}
		}

		OutsideTerrain.PaintLayer TypeFor(OwnerEn owner)
		{
			return OwnerClient.IsOwnerEvil(owner) ? OutsideTerrain.PaintLayer.Evil : fixedLayer;
		}

		void InitTypes()
		{
			if (typesInitialized)
				return;
			typesInitialized = true;
			currentType = previousType = TypeFor(owner);
		}

		void OnOwnerChangedVisual(Sector s, OwnerEn newOwner)
		{
			InitTypes();
			var type = TypeFor(newOwner);
			if (type == currentType)
				return;
			previousType = currentType;
			currentType = type;
			visualState = 0f;
		}

		/// <summary>Advances the change of look by this frame's time.</summary>
		public void UpdateVisualState()
		{
			visualState = Mathf.Min(1f, visualState + Time.deltaTime / VisualStateDuration);
		}

		public void SetParentSectorList(TerrainSectors list)
		{
			parentSectorList = list;
		}

		/// <summary>Tests the point against the border polygon itself, without any lookup.</summary>
		public bool SLOW_IsPointInside(Pos point)
		{
			return sector.IsPointInside(point);
		}
	}
}
