/*
 * Computes, for every cell of a cost field, the cost of reaching the nearest goal, which FlowField
 * then turns into directions. The constructor lays cell costs out in one flat array and seeds a
 * queue with every goal inside the bounds. Fill then takes one cell at a time and offers each
 * neighbour a path through it. A step adds 100 orthogonally or 141 diagonally, plus the entered
 * cell's own cost. A neighbour is queued again whenever its total drops, so values settle at the
 * cheapest known path; goals end at -1, walls and unreached cells at 0.
 */
namespace Seltalia.Server
{
	using Seltalia.Shared;

	using System;
	using System.Linq;
	using System.Collections.Generic;

	public static class IntegrationFieldExtensions
	{
		public static bool IsWall( this IntegrationField field, NavCell cell )
		{
			return field.CostField.IsWall( cell );
		}

		public static bool IsTargetCell( this IntegrationField field, NavCell cell )
		{
			return field.Goals.Contains( cell );
		}
	}

	public class IntegrationField : IDebugInfo
	{
		[Persist, Hidden] private int[] data;
		[Persist, Hidden] private int row;
		[Persist, Hidden] private int column;
		[Persist] private NavCell[] goals;
		[Persist, Hidden] private ICostField costs;

		private float _creationTime;

		public IntegrationField( ICostField costs, NavCell[] goals, FlowField.AsyncBuildData asyncBuildData = null )
		{
			var sw = new System.Diagnostics.Stopwatch();
			sw.Start();

			this.costs = costs;
			this.row = costs.Bounds.Size.X;
			this.column = costs.Bounds.Size.Z;
			this.goals = goals;

			this.data = new int[row * column * 16];

			// CostFieldCombined exposes its cost array directly, which avoids a GetCost call per
			// cell; other fields are sampled cell by cell into the same layout, row*4 cells per
			// line.
			int[] cdata = costs is CostFieldCombined ? ( costs as CostFieldCombined )._GetDataDirectAccess() : null;

			if ( cdata == null ) {
				cdata = new int[this.data.Length];
				for ( int j = 0; j < column * 4; j++ ) {
					for ( int i = 0; i < row * 4; i++ ) {
						cdata[j * row * 4 + i] = costs.GetCost( new NavCell( i, j ) );
					}
				}
			}

			Queue<int> open = new Queue<int>();

			foreach ( var goal in goals ) {
				// check if goal is inside bounds
				if ( costs.IsInside( goal ) ) {
					int index = goal.GetTotalIndex( row );
					open.Enqueue( index );
					// -1 is nonzero, so Expand treats goals as already visited, and FlowField's
					// Calculate skips them because they aren't positive.
					data[index] = -1;
				}
			}

			Fill( cdata, open, asyncBuildData );
			_creationTime = ( float ) sw.Elapsed.TotalSeconds;
		}

		public int[] GetCompressedData()
		{
			return data;
		}

		public int Get( NavCell cell )
		{
			return data[cell.GetTotalIndex( row )];
		}

		public NavCell[] Goals {
			get { return goals; }
		}

		public ICostField CostField {
			get { return costs; }
		}

		public int _Debug_GetMemoryUsage()
		{
			return ( data == null ? 0 : data.Length ) * sizeof( int ) + ( goals == null ? 0 : goals.Length ) * 2 * sizeof( int );
		}

		public float _Debug_GetCreationTime()
		{
			return _creationTime;
		}

		private void Fill( int[] cdata, Queue<int> open, FlowField.AsyncBuildData asyncBuildData )
		{
			while ( open.Count > 0 ) {

				// we want to be able to cancel really long running operations if something happens
				if ( asyncBuildData != null && asyncBuildData.ShouldCancel ) {
					return;
				}

				int cell = open.Dequeue();
				int integ = data[cell];

				int subrow = row * 4;

				// check if we're on the west, east, north or south border
				bool west = cell % subrow != 0;
				bool east = cell % subrow != subrow - 1;
				bool north = cell >= subrow;
				bool south = cell < data.Length - subrow;

				if ( west ) {
					Expand( integ, cdata, open, cell - 1, 100 );
				}
				if ( east ) {
					Expand( integ, cdata, open, cell + 1, 100 );
				}
				if ( north ) {
					Expand( integ, cdata, open, cell - subrow, 100 );
				}
				if ( south ) {
					Expand( integ, cdata, open, cell + subrow, 100 );
				}

				// northWest
				if ( west ) {
					if ( north && data[cell - 1] != 0 && data[cell - subrow] != 0 ) {
						Expand( integ, cdata, open, cell - 1 - subrow, 141 );
					}
				}
				// northEast
				if ( east ) {
					if ( north && data[cell + 1] != 0 && data[cell - subrow] != 0 ) {
						Expand( integ, cdata, open, cell + 1 - subrow, 141 );
					}
				}
				// southWest
				if ( west ) {
					if ( south && data[cell - 1] != 0 && data[cell + subrow] != 0 ) {
						Expand( integ, cdata, open, cell - 1 + subrow, 141 );
					}
				}
				// southEast
				if ( east ) {
					if ( south && data[cell + 1] != 0 && data[cell + subrow] != 0 ) {
						Expand( integ, cdata, open, cell + 1 + subrow, 141 );
					}
				}
			}
		}

		private void Expand( int cost, int[] cdata, Queue<int> open, int cell, int travelCost )
		{
			int cCost = cdata[cell];
			// not walkable?
			if ( cCost == -1 ) {
				return;
			}
			int oldCost = data[cell];

			// From a goal (-1) into a cost-0 cell this gives 99 orthogonally or 140 diagonally.
			int newCost = cost + cCost + travelCost;

			// 0 means unvisited, so the first offer always wins; later offers win only when
			// cheaper, and the cell is queued again so its neighbours pick up the lower value.
			if ( newCost < oldCost || oldCost == 0 ) {
				data[cell] = newCost;
				open.Enqueue( cell );
			}
		}
	}
}
