/*
 * Extension helpers answer grid questions for any ICostField: whether a cell is in bounds or a
 * wall, what height a position has, and whether a straight line between two world positions stays
 * walkable or visible. World positions become cells relative to the field's bounds start. The line
 * tests ask the field about each cell a LineRasterizer2D reports. The dirty helpers subscribe or
 * unsubscribe callbacks only on fields that implement ICostFieldChangeable.
 */
namespace Seltalia.Server
{
	using UnityEngine;

	using Seltalia.Shared;
	using SeltaliaAsync.Evil;


	public static class CostFieldExtensions
	{
		// is cell in bounds
		public static bool IsInside( this ICostField field, NavCell cell )
		{
			// Cells count from the bounds start with four cells per tile on each axis, so a field
			// 3 tiles wide accepts X from 0 to 11.
			if ( cell.X < 0 || cell.Z < 0 ) {
				return false;
			}

			Tile size = field.Bounds.Size;

			return cell.X < size.X * 4 && cell.Z < size.Z * 4;
		}

		public static bool IsWall( this ICostField field, NavCell cell )
		{
			// A negative cost marks a wall; zero and positive costs are walkable.
			return field.GetCost( cell ) < 0;
		}

		public static void RegisterDirty( this ICostField field, System.Action< TileBounds > action, System.Action< TileBounds > actionNoWalkable )
		{
			// Fields without ICostFieldChangeable have no dirty events, so nothing is registered
			// for them.
			if ( field is ICostFieldChangeable ) {
				ICostFieldChangeable changeable = (( ICostFieldChangeable ) field );
				changeable.Dirty.Register1( action );
				// The no-walkable callback is optional and is skipped when null.
				if ( actionNoWalkable != null ) {
					changeable.DirtyNoWalkable.Register1( actionNoWalkable );
				}
			}
		}

		public static void RegisterDirty( this ICostField field, ChangeableCostFieldDirtyFn action, ChangeableCostFieldDirtyFn actionNoWalkable = null )
		{
			if ( field is ICostFieldChangeable ) {
				ICostFieldChangeable changeable = (( ICostFieldChangeable ) field );
				changeable.Dirty.Register( action );
				if ( actionNoWalkable != null ) {
					changeable.DirtyNoWalkable.Register( actionNoWalkable );
				}
			}
		}

		public static void UnregisterDirty( this ICostField field, System.Action< TileBounds > action, System.Action< TileBounds > actionNoWalkable )
		{
			if ( field is ICostFieldChangeable ) {
				ICostFieldChangeable changeable = ( ICostFieldChangeable ) field;
				changeable.Dirty.Unregister( action );
				if ( actionNoWalkable != null ) {
					changeable.DirtyNoWalkable.Unregister( actionNoWalkable );
				}
			}
		}

		public static void UnregisterDirty( this ICostField field, ChangeableCostFieldDirtyFn action, ChangeableCostFieldDirtyFn actionNoWalkable = null )
		{
			if ( field is ICostFieldChangeable ) {
				ICostFieldChangeable changeable = ( ICostFieldChangeable ) field;
				changeable.Dirty.Unregister( action );
				if ( actionNoWalkable != null ) {
					changeable.DirtyNoWalkable.Unregister( actionNoWalkable );
				}
			}
		}

		public static bool HasLineOfWalk( this ICostField field, Pos from, Pos to )
		{
			NavCell nop;
			return HasLineOfWalk( field, from, to, out nop );
		}

		public static bool HasLineOfWalk( this ICostField field, Pos from, Pos to, out NavCell lastWalkableCell )
		{
			var start = field.Bounds.Start;
			// The rasterizer works in world units, so the start tile scaled by Tile.SIZE places
			// cell (0,0), and each raster step is NavCell.Width wide.
			Pos offset = new Pos( start.X * Tile.SIZE, start.Z * Tile.SIZE );

			var lr = new LineRasterizer2D( from, to, offset, new Pos( NavCell.Width, NavCell.Width ) );
			int step = 0, row = 0, column = 0, row2 = 0, column2 = 0;

			lastWalkableCell = new NavCell();
			while ( lr.Next( ref step, ref row, ref column, ref row2, ref column2 ) ) {
				NavCell cell = new NavCell( row, column );
				NavCell cell2 = ( step == 1 ) ? cell : new NavCell( row2, column2 );

				// A step of 1 reports one cell. Other steps also report a second cell, and the
				// line counts as blocked only if both are walls, so passing beside a single wall
				// is allowed.
				if ( field.IsWall( cell ) && ( step == 1 || field.IsWall( cell2 ) ) ) {
					// we can not walk diagonally between two walls
					// are we walking a diagonal here?
					return false;
				}

				// Holds the latest cell passed so callers can stop short of a block; if the first
				// cell blocks, it stays a default NavCell.
				lastWalkableCell = cell;
			}
			return true;
		}

		public static bool HasLineOfSight( this ICostField field, Pos from, Pos to )
		{
			NavCell nop;
			return HasLineOfSight( field, from, to, out nop );
		}

		public static bool HasLineOfSight( this ICostField field, Pos from, Pos to, out NavCell collisionCell )
		{
			var start = field.Bounds.Start;
			// Start and end in the same cell can't be blocked, so rasterizing is skipped.
			if ( from.ToNavCell( start ) == to.ToNavCell( start ) ) {
				collisionCell = new NavCell();
				return true;
			}
			Pos offset = new Pos( start.X * Tile.SIZE, start.Z * Tile.SIZE );

			var lr = new LineRasterizer2D( from, to, offset, new Pos( NavCell.Width, NavCell.Width ) );
			int step = 0, row = 0, column = 0, row2 = 0, column2 = 0;
			while ( lr.Next( ref step, ref row, ref column, ref row2, ref column2 ) ) {
				NavCell cell = new NavCell( row, column );
				NavCell cell2 = ( step == 1 ) ? cell : new NavCell( row2, column2 );

				// Sight uses IsOpaque rather than cost, so a field can block walking without
				// blocking sight, or the reverse.
				if ( field.IsOpaque( cell ) && ( step == 1 || field.IsOpaque( cell2 ) ) ) {
					// we can not look diagonally between two opaque cells
					collisionCell = cell;
					return false;
				}
			}
			collisionCell = new NavCell();
			return true;
		}

		public static bool HeightLessEqual( this ICostField field, Pos from, Pos to )
		{
			var start = field.Bounds.Start;
			NavCell cellFrom = from.ToNavCell( start );
			NavCell cellTo = to.ToNavCell( start );

			byte fromHeight = field.GetHeight( cellFrom );
			byte toHeight = field.GetHeight( cellTo );

			// True when the target is no higher: heights 3 to 2 or 3 to 3 pass, 2 to 3 does not.
			return toHeight <= fromHeight;
		}

		public static byte GetHeight( this ICostField field, Pos pos )
		{
			var start = field.Bounds.Start;
			NavCell cell = pos.ToNavCell( start );

			return field.GetHeight( cell );
		}
	}
}
