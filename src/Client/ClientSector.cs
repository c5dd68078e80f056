using System;
using System.Collections.Generic;
using Seltalia.Evil;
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
	public class ClientSector : Sector, IEvilificationDebugging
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
				int n = sector.BorderCount;
				float area = 0f, x = 0f, z = 0f;
				for (int i = 0, j = n - 1; i < n; j = i++)
				{
					Pos a = sector.Point(j), b = sector.Point(i);
					float cross = a.X * b.Z - b.X * a.Z;
					area += cross;
					x += (a.X + b.X) * cross;
					z += (a.Z + b.Z) * cross;
				}
				if (Mathf.Abs(area) < 1e-6f)
				{
					var sum = Pos.Zero;
					for (int i = 0; i < n; i++)
						sum += sector.Point(i);
					return n > 0 ? sum / n : Pos.Zero;
				}
				return new Pos(x / (3f * area), z / (3f * area));
			}
		}

		/// <summary>The area inside the outline (holes not subtracted), in square metres.</summary>
		public float area
		{
			get
			{
				int n = sector.BorderCount;
				float twice = 0f;
				for (int i = 0, j = n - 1; i < n; j = i++)
				{
					Pos a = sector.Point(j), b = sector.Point(i);
					twice += a.X * b.Z - b.X * a.Z;
				}
				return Mathf.Abs(twice) * 0.5f;
			}
		}

		/// <summary>The edges of the outline, on the XZ plane (x, z as the vector's x, y).</summary>
		public IEnumerable<Line> Edges
		{
			get
			{
				int n = sector.BorderCount;
				for (int i = 0, j = n - 1; i < n; j = i++)
				{
					Pos a = sector.Point(j), b = sector.Point(i);
					yield return new Line { point0 = new Vector2(a.X, a.Z), point1 = new Vector2(b.X, b.Z) };
				}
			}
		}

		/// <summary>Tests the point against the outline only; holes (other sectors inside) count as inside.</summary>
		public bool SLOW_IsPointInsideBorder(Pos point)
		{
			var outline = new Polygon();
			outline.points = sector.points;
			return outline.IsPointInside(point);
		}

		/// <summary>
		/// Whether the point belongs to this sector: inside the outline and, with excludeHoles,
		/// not in one of its holes.
		/// </summary>
		public bool SLOW_IsPointOwnedBy(Pos point, bool excludeHoles)
		{
			return excludeHoles ? sector.IsPointInside(point) : SLOW_IsPointInsideBorder(point);
		}

		/// <summary>Starts without a change of look: shows the type its owner gives.</summary>
		public void InitVisualState()
		{
			typesInitialized = false;
			InitTypes();
			visualState = 1f;
		}

		/// <summary>Starts the change of look from the previous type to the current one again.</summary>
		public void ResetUpdateState()
		{
			InitTypes();
			visualState = 0f;
		}

		/// <summary>Sets both looks and how far the change from previous to current has gone (0..1).</summary>
		public void SetVisualState(OutsideTerrain.PaintLayer current, OutsideTerrain.PaintLayer previous, float state)
		{
			typesInitialized = true;
			currentType = current;
			previousType = previous;
			visualState = Mathf.Clamp01(state);
		}

		void IEvilificationDebugging.SetCurrentType(OutsideTerrain.PaintLayer type)
		{
			InitTypes();
			currentType = type;
		}

		void IEvilificationDebugging.SetPreviousType(OutsideTerrain.PaintLayer type)
		{
			InitTypes();
			previousType = type;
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
