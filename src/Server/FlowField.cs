/*
 * Integration costs are turned into a per-cell direction grid that units follow toward a set of
 * goal cells. Builds run in AsyncBuildData, either on the calling thread through SyncRebuild or on
 * the thread pool through StartAsyncRebuild, after which the caller hands the builder to Fill.
 * Each build creates an IntegrationField for the cost field and goals. It then picks, for every
 * cell, the neighbour with the lowest integrated cost and stores it as a direction index. Results
 * can be written to a binary file and read back.
 */
namespace Seltalia.Server
{
	using Seltalia.Shared;

	using System;
	using System.Linq;
	using System.IO;

	using Pool = SeltaliaAsync.Evil.ThreadPool;
	using EThread = System.Threading.Thread;
	using System.Threading;
	using System.Diagnostics;

	public static class FlowFieldExtensions
	{
		public static Pos GetCenter( this FlowField field, NavCell cell )
		{
			return cell.GetCenter( field.CostField.Bounds.Start );
		}

		public static NavCell GetNearestNonWall( this FlowField field, NavCell cell )
		{
			// Rings of radius 1 to 19 are searched outward and the first non-wall cell wins; if
			// none is found the original cell is returned.
			for ( int radius = 1; radius < 20; radius++ ) {
				foreach ( var ncell in cell.GetRadius( radius, field.CostField.Bounds.Size.X, field.CostField.Bounds.Size.Z ) ) {
					if ( !field.IsWall( ncell ) ) {
						return ncell;
					}
				}
			}
			return cell;
		}

		public static bool IsTargetCell( this FlowField field, NavCell cell )
		{
			return field.Goals.Contains( cell );
		}

		public static bool IsWall( this FlowField field, NavCell cell )
		{
			return field.CostField.IsWall( cell );
		}
	}

	/*
		"A Field of Arrows"
	*/
	public class FlowField : IDebugInfo
	{
		/// <summary>
		/// Per tile, sixteen 4-bit direction indices into vectorMap; reachable holds one bit per
		/// cell of the tile.
		/// </summary>
		private ulong[] data;
		private ushort[] reachable;
		private int row;
		private int column;
		private NavCell[] goals;
		private ICostField costField;

		[NonSerialized] public bool IsDirty;

		private float _creationTime;

		private static Pos[] vectorMap;

		public FlowField( ICostField costField, NavCell[] goals )
		{
			this.costField = costField;
			this.goals = goals;
			row = costField.Bounds.Size.X;
			column = costField.Bounds.Size.Z;
			data = null;
			reachable = null;
		}

		static FlowField()
		{
			// Index i is (0,1) rotated by i*22.5 degrees, giving 16 evenly spaced unit vectors.
			vectorMap = new Pos[16];
			for ( int i = 0; i < 16; i++ ) {
				vectorMap[i] = MathEx.RotateDeg( new Pos( 0, 1 ), i * 22.5f );
			}
		}

		public NavCell[] Goals {
			get { return goals; }
		}

		public ICostField CostField {
			get { return costField; }
		}

		public void DumpToDisk( string filename )
		{
			// Layout: row and column as int32, the raw data and reachable arrays, the goal count,
			// then each goal as two int16. data and reachable have to be built already, and goal
			// coordinates are cut to 16 bits.
			using ( BinaryWriter sw = new BinaryWriter( new FileStream( filename, FileMode.Create ) ) ) {
				sw.Write( row );
				sw.Write( column );

				byte[] bytes = new byte[data.Length * sizeof( ulong )];
				Buffer.BlockCopy( data, 0, bytes, 0, bytes.Length );
				sw.Write( bytes );

				bytes = new byte[reachable.Length * sizeof( ushort )];
				Buffer.BlockCopy( reachable, 0, bytes, 0, bytes.Length );
				sw.Write( bytes );

				sw.Write( goals.Length );
				for ( int i = 0; i < goals.Length; i++ ) {
					sw.Write( (short) goals[i].X );
					sw.Write( (short) goals[i].Z );
				}
			}
		}

		public static FlowField LoadFromDisk( ICostField costField, string fileName )
		{
			using ( BinaryReader sw = new BinaryReader( new FileStream( fileName, FileMode.Open ) ) ) {
				int row = sw.ReadInt32();
				int column = sw.ReadInt32();

				// Array sizes come from the stored row and column, and these replace the values
				// the constructor took from the cost field's bounds.
				byte[] bytes = new byte[row * column * sizeof( ulong )];
				sw.Read( bytes, 0, bytes.Length );
				ulong[] data = new ulong[row * column];
				Buffer.BlockCopy( bytes, 0, data, 0, bytes.Length );

				bytes = new byte[row * column * sizeof( ushort )];
				sw.Read( bytes, 0, bytes.Length );
				ushort[] reachable = new ushort[row * column];
				Buffer.BlockCopy( bytes, 0, reachable, 0, bytes.Length );

				NavCell[] goals = new NavCell[sw.ReadInt32()];
				for ( int i = 0; i < goals.Length; i++ ) {
					int x = sw.ReadInt16();
					int z = sw.ReadInt16();
					goals[i] = new NavCell( x, z );
				}

				FlowField field = new FlowField( costField, goals );
				field.row = row;
				field.column = column;
				field.data = data;
				field.reachable = reachable;
				return field;
			}
		}

		public void SyncRebuild()
		{
			System.Diagnostics.Stopwatch sw = new Stopwatch();
			sw.Start();

			// Runs the whole build on the calling thread; nothing else holds this builder, so it
			// can't be cancelled.
			AsyncBuildData buildData = new AsyncBuildData( row, column, costField, goals );
			buildData.DoWork( null );
			this.data = buildData.data;
			this.reachable = buildData.reachable;

			_creationTime = ( float ) sw.Elapsed.TotalSeconds;
		}

		public bool IsReady {
			get { return this.data != null; }
		}

		internal AsyncBuildData StartAsyncRebuild()
		{
			AsyncBuildData buildData = new AsyncBuildData( row, column, costField, goals );
			// The build runs on a pool thread; the caller keeps the builder to poll Finished or
			// call Cancel, then passes it to Fill.
			buildData.Go();
			return buildData;
		}

		internal void Fill( AsyncBuildData asyncBuilder )
		{
			// Copies whatever the builder holds, so it belongs after Finished is set; a cancelled
			// build may leave data null or partly filled.
			this.data = asyncBuilder.data;
			this.reachable = asyncBuilder.reachable;
			this._creationTime = asyncBuilder._creationTime;
		}

		public int _Debug_GetMemoryUsage()
		{
			return ( data == null ? 0 : data.Length * sizeof( ulong ) ) + ( goals == null ? 0 : goals.Length * 2 * sizeof( short ) )
			       + ( reachable == null ? 0 : reachable.Length * sizeof( ushort ) );
		}

		public float _Debug_GetCreationTime()
		{
			return _creationTime;
		}

		public Pos GetDirection( NavCell cell )
		{
			int tileIndex = cell.GetTileIndex( row );
			// Cells outside the array yield a zero vector. Cells without a computed direction keep
			// index 0 and read as (0,1), so IsReachable is needed to tell them apart.
			if ( tileIndex < 0 || tileIndex >= data.Length ) {
				return Pos.Zero;
			}
			ulong vector = data[tileIndex] >> ( cell.SubTileIndex * 4 );
			return vectorMap[vector & 15];
		}

		public bool IsReachable( NavCell cell )
		{
			return ( ( reachable[cell.GetTileIndex( row )] >> cell.SubTileIndex ) & 1 ) != 0;
		}

		public class AsyncBuildData
		{
			public ulong[] data;
			public ushort[] reachable;
			private int row;
			private int column;
			private ICostField costField;
			private NavCell[] goals;
			private IntegrationField integrationField;
			private int[] idata;
			public volatile bool Finished;
			private volatile bool shouldCancel;
			public float _creationTime;

			/// <summary>
			/// The eight neighbours in circular order, each 45 degrees from the next, with the last
			/// wrapping back to the first; Calculate relies on this order to blend tied
			/// neighbouring directions.
			/// </summary>
			private static Vector2i[] possibleLocalTargets = new Vector2i[] {
				new Vector2i( 0, 1 ),
				new Vector2i( 1, 1 ),
				new Vector2i( 1, 0 ),
				new Vector2i( 1, -1 ),
				new Vector2i( 0, -1 ),
				new Vector2i( -1, -1 ),
				new Vector2i( -1, 0 ),
				new Vector2i( -1, 1 )
			};

			public bool ShouldCancel {
				get { return shouldCancel; }
			}

			public AsyncBuildData( int row, int column, ICostField costField, NavCell[] goals )
			{
				this.row = row;
				this.column = column;
				this.costField = costField;
				this.goals = goals;
			}

			public void DoWork( object dummy )
			{
				PerfMon.Report( PerfCat.FlowField, 1 );

				if ( shouldCancel ) {
					return;
				}

				System.Diagnostics.Stopwatch sw = new Stopwatch();
				sw.Start();

				// The builder is passed in so the integration fill loop can stop on Cancel.
				if ( integrationField == null ) {
					integrationField = new IntegrationField( costField, goals, this );
				}

				if ( shouldCancel ) {
					return;
				}

				idata = integrationField.GetCompressedData();

				// Fresh zeroed arrays each run, since Calculate ORs bits into them.
				this.data = new ulong[row * column];
				this.reachable = new ushort[row * column];

				// don't calculate outer row and column
				for ( int j = 1; j < column - 1; j++ ) {
					for ( int i = 1; i < row - 1; i++ ) {
						for ( int sub = 0; sub < 16; sub++ ) {
							Calculate( i, j, sub );
						}

						// Cancellation is checked once per tile; a cancelled build returns without
						// setting Finished.
						if ( shouldCancel ) {
							return;
						}
					}
				}

				// Set only after the last tile, so a true value means data and reachable are
				// complete.
				Finished = true;
				_creationTime = ( float ) sw.Elapsed.TotalSeconds;
				PerfMon.Report( PerfCat.FlowFieldTime, ( int ) sw.ElapsedMilliseconds );
			}

			public void Cancel()
			{
				this.shouldCancel = true;
			}

			private void Calculate( int xpos, int zpos, int sub )
			{
				int subrow = row * 4;

				int index = ( zpos * 4 + sub / 4 ) * row * 4 + ( xpos * 4 + sub % 4 );
				int integration = idata[index];
				// 0 means a wall or a cell never reached. Goals hold -1 and are skipped too, so
				// goal cells get no direction and no reachable bit.
				if ( integration <= 0 ) {
					// Skip the wall to improve performance (we can't even walk inside walls..)
					return;
				}

				int cellindex = xpos + zpos * row;
				Pos flow = Pos.Zero;
				int minInteg = int.MaxValue;

				int best = -1;

				for ( int i = 0; i < possibleLocalTargets.Length; i++ ) {

					Vector2i evilTarget = possibleLocalTargets[i];
					// Leaving out the outer tile ring keeps these one-cell offsets inside idata.
					int evilTargetIndex = index + evilTarget.Z * subrow + evilTarget.X;
					int evilTargetInteg = idata[evilTargetIndex];

					// check if there's a wall
					if ( evilTargetInteg == 0 ) {
						continue;
					}

					int travelCost = 100;
					// Diagonals cost 141, about 100 times the square root of 2, and are refused
					// when either orthogonal neighbour is 0, so units can't cut past wall corners.
					if ( ( evilTarget.X * evilTarget.Z ) != 0 ) {
						travelCost = 141;
						// check if we can cut the way
						if ( idata[index + evilTarget.Z * subrow] == 0 || idata[index + evilTarget.X] == 0 ) {
							continue;
						}
					}

					// A neighbouring goal (-1) scores 99 orthogonally, so a step straight into a
					// goal beats other neighbours.
					int val = evilTargetInteg + travelCost;

					if ( val > minInteg ) {
						continue;
					}

					if ( val < minInteg ) {
						minInteg = val;
						flow = new Pos( evilTarget.X, evilTarget.Z );
						best = i;
					}
					else {
						// A tie with the entry right after the best, or between the last and first
						// entries, blends the two: N (0,1) tied with NE (1,1) gives about (0.71,
						// 1.71), pointing between them.
						if ( i == best + 1 || ( i == possibleLocalTargets.Length - 1 && best == 0 ) ) {
							Pos cur = flow.Normalized;
							Pos evil = new Pos( evilTarget.X, evilTarget.Z );
							flow = cur + evil.Normalized;
						}
					}
				}

				// No usable neighbour: the cell keeps index 0 and stays unreachable.
				if ( best == -1 ) {
					return;
				}

				Heading dir = flow.ToHeading();
				// The angle rounds to the nearest 22.5-degree step and wraps to 0-15; 350 degrees
				// rounds to 16 and wraps to 0.
				ulong vector = ( ulong ) MathEx.Round( dir.Angle / 22.5f ) % 16;
				// Each cell owns four bits at sub*4, so 16 cells fill the 64-bit word.
				vector <<= ( sub * 4 );
				data[cellindex] |= vector;
				reachable[cellindex] |= ( ushort ) ( 1 << sub );
			}

			public void Go()
			{
				// The pool calls DoWork with an argument it doesn't use.
				Pool.Instance.QueueAsyncExecution( DoWork );
			}
		}
	}
}
