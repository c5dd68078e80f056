/*
 * Serializable store of walkable-area polygons, each paired by index with a WalkabilityType in
 * walkableInfos. Point queries test polygons in list order and answer from the first one that
 * contains the point. The walkable list of bools is an older representation that MigrateToNew
 * converts into walkableInfos.
 */
using System;
using System.Collections.Generic;

namespace Seltalia.Shared {

	[Serializable]
	public class SharedWalkableArea {

		/// <summary>
		/// areas and walkableInfos must stay the same length; Add and Clear change both together.
		/// </summary>
		[Persist]
		public List<Polygon> areas = new List<Polygon>();
		[Persist]
		public List<bool> walkable = new List<bool>();
		[Persist]
		public List<WalkabilityType> walkableInfos = new List<WalkabilityType>();

		public enum WalkabilityType {
			Walkable = 0,
			NotWalkableAndNotOccluding = 1,
			NotWalkableAndOccluding = 2,
		}

		// ########## queries ##########

		public bool IsWalkable( Pos point )
		{
			// When polygons overlap, the lowest index wins; a point outside every polygon counts
			// as not walkable.
			for( int i = 0; i < areas.Count; i++ )
				if( areas[i].IsPointInside(point) )
					return walkableInfos[i] == WalkabilityType.Walkable;
			return false;
		}

		public bool IsOccluding( Pos point )
		{
			for( int i = 0; i < areas.Count; i++ )
				if( areas[i].IsPointInside(point) )
					return walkableInfos[i] == WalkabilityType.NotWalkableAndOccluding;
			return false;
		}

		public bool IsAreaWalkable( int index )
		{
			return walkableInfos[index] == WalkabilityType.Walkable;
		}

		public bool IsAreaOccluding( int index )
		{
			return walkableInfos[index] == WalkabilityType.NotWalkableAndOccluding;
		}

		// ########## modification ##########

		public void Add( Polygon polygon )
		{
			areas.Add(polygon);
			walkableInfos.Add(WalkabilityType.Walkable);
		}

		public void Add( List<Pos> points )
		{
			areas.Add(new Polygon(points));
			walkableInfos.Add(WalkabilityType.Walkable);
		}

		public void AddHole( List<Pos> hole )
		{
			for( int i = 0; i < areas.Count; i++ )
				areas[i].AddHole(hole);
		}

		public void Clear( )
		{
			areas.Clear();
			walkableInfos.Clear();
		}

		public int Count {
			get { return areas.Count; }
		}

		public Polygon this [ int i ] {
			get { return areas[i]; }
		}

		/// <summary>
		/// Polygon points are read as a flat list of alternating coordinates; with 5 entries, j
		/// takes 0 and 2 and yields two Pos, dropping the odd last value.
		/// </summary>
		public IEnumerable<Pos> AllPoints()
		{
			for( int i = 0; i < areas.Count; i++ )
				for( int j = 0; j < areas[i].points.Count - 1; j += 2 )
					yield return new Pos(areas[i].points[j], areas[i].points[j + 1]);
		}

		public List<Polygon> GetPolygonsCopy()
		{
			return new List<Polygon>(areas);
		}

		public List<bool> GetWalkableCopy()
		{
			return new List<bool>(walkable);
		}

		public List<WalkabilityType> GetWalkableInfoCopy()
		{
			return new List<WalkabilityType>(walkableInfos);
		}

		public int FindAreaContaining( Pos point )
		{
			for( int i = 0; i < areas.Count; i++ )
				if( areas[i].IsPointInside(point) )
					return i;
			return -1;
		}

		public WalkabilityType GetWalkability( int index )
		{
			return walkableInfos[index];
		}

		public void SetWalkability( int index, bool w )
		{
			walkable[index] = w;
		}

		public void SetWalkability( int index, WalkabilityType w )
		{
			walkableInfos[index] = w;
		}

		public void SwitchWalkability( int index )
		{
			// Cycles through the three types: NotWalkableAndOccluding (2) plus 1 is 3, and 3 % 3
			// wraps back to Walkable (0).
			walkableInfos[index] = (WalkabilityType)((int)(walkableInfos[index] + 1) % 3);
		}

		public void MigrateToNew()
		{
			// Runs only when no new-style data exists yet, so calling it twice does not duplicate
			// entries; true becomes Walkable and false becomes NotWalkableAndNotOccluding.
			if( walkableInfos.Count == 0 )
			{
				for( int i = 0; i < walkable.Count; i++ )
					walkableInfos.Add( walkable[i] ? WalkabilityType.Walkable : WalkabilityType.NotWalkableAndNotOccluding );
				walkable.Clear();
			}
		}
	}
}
