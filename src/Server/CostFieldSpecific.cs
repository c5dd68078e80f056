/*
 * A component holds a cost grid authored per tile, two bits per cell, and places and rotates it
 * with its entity when first created. OnEndCreate turns the grid by the heading in 90-degree steps
 * and moves the bounds to the entity's tile. It records the cell offset that GetCost subtracts,
 * then adds the field to the combined field for its locked state. Walls can be reported as a large
 * finite cost instead of a negative one, and that choice also sets the wall flag passed to Add and
 * Remove.
 */
namespace Seltalia.Server
{
	using Seltalia.Shared;
	using SeltaliaAsync.Evil;
	using System;
	using System.Collections.Generic;

	[RequireCanNotMove]
	public class CostFieldSpecific : IDisposable, IComponent, IComponentCreationCallback, ICostField, ICostFieldLockedChangeable, IValidatableObject, IDebugInfo
	{
		[Persist, RelativePosition( OnlyWhenNotPlaying = true )] private TileBounds bounds;
		[Persist, Hidden] private int row;
		[Persist, Hidden] private NavCell boundsCellOffset;
		[Persist] private Seltalia.Shared.LockedEn state;

		/// <summary>
		/// Each uint packs the 16 cells of one tile, two bits per cell, as indices into
		/// CostFieldCheap.CostValues; tiles are stored line by line, row tiles wide.
		/// </summary>
		[Persist, Hidden] private uint[] data = new uint[0];
		[Persist] private bool treatWallAsHighCosts = true;

		public Entity Entity { get; private set; }

		public TileBounds Bounds {
			get { return bounds; }
		}

		public int GetCost( NavCell cell )
		{
			cell = new NavCell( cell.X - boundsCellOffset.X, cell.Z - boundsCellOffset.Z );

			// Cells outside the grid cost 0. The grid height in cells is data.Length / row * 4, so
			// 6 tiles with row 2 gives 3 tiles, which is 12 cells.
			if ( cell.X >= row * 4 || cell.X < 0 || cell.Z >= data.Length / row * 4 || cell.Z < 0 ) {
				return 0;
			}

			int tileIndex = cell.GetTileIndex( row );
			// A cell's code sits at bit SubTileIndex*2; sub-tile 5 reads bits 10 and 11.
			int cost = CostFieldCheap.CostValues[( data[tileIndex] >> ( cell.SubTileIndex * 2 ) ) & 3];
			// With this flag walls become 50000, which is walkable but costly, and IsOpaque then
			// never reports true.
			if ( treatWallAsHighCosts && cost < 0 ) {
				return 50000;
			}
			return cost;
		}

		public bool IsOpaque( NavCell cell )
		{
			return GetCost( cell ) < 0;
		}

		public byte GetHeight( NavCell cell )
		{
			return 0;
		}

		public void CheckInit()
		{
		}

		public int _Debug_GetMemoryUsage()
		{
			return data.Length * 4;
		}

		public float _Debug_GetCreationTime()
		{
			return 0;
		}

		public void OnEndCreate( bool isNewCreated )
		{
			var position = Entity.Location.Position;
			Tile offset = ( position + new Pos( 1.49f, 1.49f ) ).ToTile();
			if ( isNewCreated ) {

				// Heading rounds to the nearest quarter turn: 100 degrees gives (100+45)/90 = 1
				// rotation, and 300 degrees gives 3.
				int rotation = ( int ) ( Entity.Location.Heading.Angle + 45f ) / 90;
				for ( int i = 0; i < rotation; i++ ) {
					Rotate( ref bounds, ref data );
				}
				bounds.Start += offset;

				// row is taken before the bounds may grow below, so it stays the grid's width in
				// tiles for GetCost's indexing.
				row = bounds.Size.X;

				var corner = ( position + new Pos( 1.51f, 1.51f ) ).ToTile();
				// When +1.49 and +1.51 fall in different tiles, the bounds gain one tile per axis;
				// the data layout is unaffected.
				if ( corner != offset ) {
					bounds.Size += new Tile( 1, 1 );
				}

				boundsCellOffset = position.ToNavCell( offset );

				if ( state != LockedEn.Unlocked ) {
					CostFieldCombined cf = Entity.GetCostField( state );
					if ( cf != null ) {
						// Passes true as the wall flag only when walls keep their negative cost.
						cf.Add( this, !treatWallAsHighCosts );
					}
				}
			}
		}

		public static void Rotate( ref TileBounds bounds, ref uint[] data )
		{
			int row = bounds.Size.X;
			int column = data.Length / row;

			// swap tiles bounds dimension
			int temp = bounds.Start.X;
			bounds.Start.X = bounds.Start.Z;
			bounds.Start.Z = temp;

			temp = bounds.Size.X;
			bounds.Size.X = bounds.Size.Z;
			bounds.Size.Z = temp;

			// swap cells
			uint[] dataNew = new uint[data.Length];
			for ( int j = 0; j < column * 4; j++ ) {
				for ( int i = 0; i < row * 4; i++ ) {
					NavCell cellOld = new NavCell( i, j );
					// Cell (i, j) moves to (j, row*4-1-i), a quarter turn. With row 2, cell (0,0)
					// lands at (0,7) and cell (7,0) at (0,0). The new grid is column tiles wide,
					// hence GetTileIndex(column).
					NavCell cellNew = new NavCell( j, row * 4 - i - 1 );

					int tileIndexNew = cellNew.GetTileIndex( column );
					int tileIndexOld = cellOld.GetTileIndex( row );

					int subTileIndexNew = cellNew.SubTileIndex;
					int subTileIndexOld = cellOld.SubTileIndex;

					uint cost = ( data[tileIndexOld] >> ( subTileIndexOld * 2 ) ) & 3;

					if ( tileIndexNew < 0 || tileIndexNew >= dataNew.Length ) {
						LoggingBase<IComponent>.Fail( "x = {0}, z = {1}", i, j );
					}

					// dataNew starts zeroed, so OR-ing each 2-bit code into its slot is enough.
					dataNew[tileIndexNew] |= ( ( uint ) cost ) << ( subTileIndexNew * 2 );
				}
			}
			data = dataNew;
		}

		public void Dispose()
		{
			SetLockedState( LockedEn.Unlocked );
		}

		public void SetLockedState( Seltalia.Shared.LockedEn state )
		{
			if ( !Entity.IsInitialized( this ) ) {
				this.state = state;
				return;
			}

			if ( state == this.state ) {
				return;
			}

			// remove costfield from old state
			var oldcf = Entity.GetCostField( this.state );
			if ( oldcf != null ) {
				// Remove and Add pass the same wall flag, which doesn't change after creation.
				oldcf.Remove( this, !treatWallAsHighCosts );
			}
			// update state
			this.state = state;

			// add costfield to new state
			var cf = Entity.GetCostField( this.state );
			if ( cf != null ) {
				cf.Add( this, !treatWallAsHighCosts );
			}
		}
	}
}
