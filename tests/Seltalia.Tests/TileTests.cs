using System;
using System.Collections.Generic;
using System.IO;
using Seltalia.Evil;
using Seltalia.Internal.Server;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using Xunit;

namespace Seltalia.Tests
{
	/// <summary>
	/// The tile grid the server digs, fortifies and paths over.
	/// </summary>
	public class TileTests
	{
		static readonly Tile Origin = new Tile(10, 20);

		/// <summary>
		/// A field of rock at Origin in which the '.' tiles of the map are dug. rows[0] is the
		/// northmost row.
		/// </summary>
		static TileFieldAccess Field(params string[] rows)
		{
			byte[] flags = null;
			var field = new TileFieldAccess(new AsyncTileFieldData(Origin.X, Origin.Z, rows[0].Length, rows.Length, ref flags));
			for (int r = 0; r < rows.Length; r++)
			{
				for (int x = 0; x < rows[r].Length; x++)
				{
					if (rows[r][x] == '.') field.SetDigged(new Tile(Origin.X + x, Origin.Z + rows.Length - 1 - r), true);
				}
			}
			return field;
		}

		static Tile At(int x, int z)
		{
			return new Tile(Origin.X + x, Origin.Z + z);
		}

		[Fact]
		public void DiggingShowsInTheFieldAndTellsListenersOnce()
		{
			var field = Field(
				"###",
				"#.#",
				"###");
			var dug = new List<Tile>();
			var filled = new List<Tile>();
			field.internalData.onTileDigged += (sender, e) => dug.Add(e.tile);
			field.internalData.onTileFilled += (sender, e) => filled.Add(e.tile);
			var cloaked = new CloakedTileField(field.internalData);

			// As the server's TileManager digs and FillTileJob fills: through the field.
			field.SetDigged(At(1, 2), true);
			field.SetDigged(At(1, 2), true);

			Assert.True(field.IsDigged(At(1, 2)));
			Assert.Equal(new[] { At(1, 2) }, dug);
			// The owner's view shows the new floor only once it is discovered.
			Assert.False(cloaked.IsDigged(At(1, 2)));
			field.SetDiscovered(At(1, 2), true);
			Assert.True(cloaked.IsDigged(At(1, 2)));

			field.SetDigged(At(1, 1), false);
			Assert.Equal(new[] { At(1, 1) }, filled);
			Assert.False(field.IsDigged(At(1, 1)));
		}

		[Fact]
		public void FortifyingRaisesOnlyTheWallSideFacingTheFloor()
		{
			var field = Field(
				"....",
				".#..",
				"....");
			var wall = At(1, 1);

			field.UpgradeWall(At(2, 1), wall, WallTier.Tier2);

			// What JobManager.CanFortify and a room's wall efficiency read.
			Assert.Equal(WallTier.Tier2, field.GetLowestTier(At(2, 1), wall));
			Assert.True(field.IsWallUpgraded(At(2, 1), wall, WallTier.Tier1));
			Assert.False(field.IsWallUpgraded(At(2, 1), wall, WallTier.Tier3));
			Assert.Equal(WallTier.Raw, field.GetLowestTier(At(0, 1), wall));
			Assert.Equal(WallTier.Raw, field.GetLowestTier(At(1, 2), wall));
		}

		[Fact]
		public void FlowFieldLeadsAroundAWallAndLeavesAnEnclosedTileUnreachable()
		{
			// A wall at x = 3 splits the field up to the passage in row 4; tile (5, 1) is walled in.
			var field = Field(
				"#######",
				"#.....#",
				"#..#..#",
				"#..####",
				"#..##.#",
				"#######");
			var costField = new CostFieldCheap();
			costField.ResetFromTileField(field);
			var start = costField.Bounds.Start;
			var goal = new NavCell(start, At(1, 2), 5);

			var flow = new FlowField(costField, new[] { goal });
			flow.SyncRebuild();

			Assert.False(flow.IsReachable(new NavCell(start, At(5, 1), 5)));

			// Following the arrows from the far side of the wall reaches the goal through the
			// passage, never entering rock.
			var pos = new NavCell(start, At(5, 3), 5).GetCenter(start);
			int steps = 0, northmost = pos.ToTile().Z;
			for (; steps < 200 && pos.ToNavCell(start) != goal; steps++)
			{
				var cell = pos.ToNavCell(start);
				Assert.True(flow.IsReachable(cell));
				Assert.False(costField.IsWall(cell));
				var dir = flow.GetDirection(cell);
				pos = new Pos(pos.X + dir.X * 0.3f, pos.Z + dir.Z * 0.3f);
				northmost = System.Math.Max(northmost, pos.ToTile().Z);
			}
			Assert.True(steps < 200);
			Assert.Equal(At(0, 4).Z, northmost);
		}

		[Fact]
		public void LineThroughACellCornerReportsBothCellsBesideIt()
		{
			// HasLineOfWalk blocks such a step only when both side cells are walls.
			var line = new LineRasterizer2D(new Pos(0.375f, 0.375f), new Pos(1.875f, 1.875f), new Pos(0, 0), new Pos(0.75f, 0.75f));
			int step = 0, row = 0, column = 0, row2 = 0, column2 = 0;
			var seen = new List<string>();
			while (line.Next(ref step, ref row, ref column, ref row2, ref column2))
			{
				seen.Add(step == 1 ? row + "," + column : row + "," + column + "|" + row2 + "," + column2);
			}

			Assert.Equal(new[] { "0,0", "1,0|0,1", "1,1", "2,1|1,2", "2,2" }, seen);
		}
	}
	/// <summary>
	/// A region's NavGrid in a small server world booted from template blocks as
	/// GameLogicServer.BootServer does (see ServerTests).
	/// </summary>
	public class NavGridTests : IDisposable
	{
		private readonly TestServer test = new TestServer();

		public NavGridTests()
		{
			test.Boot(new[] {
				TestServer.WorldTemplate().Add("FlowFieldManager", Block.Empty).Add("DoorManager", Block.Empty),
				TestServer.DungeonTemplate().Add("NavGrid", Block.Empty) });
		}

		public void Dispose()
		{
			test.Dispose();
		}

		[Fact]
		public void ShortestPathLeadsAroundAWallAndNotIntoAnEnclosedTile()
		{
			// Rows z = 3..1 of x = 1..5 are dug but for a wall at x = 3 up to z = 2; (6, 6) is
			// dug alone in the rock.
			Region region = Region.GetRegion(new Tile(1, 1));
			string[] rows = { ".....", "..#..", "..#.." };
			for (int r = 0; r < rows.Length; r++)
				for (int x = 0; x < rows[r].Length; x++)
					if (rows[r][x] == '.')
						region.TileManager.DestroyTileAndCreateLoot(null, new Tile(1 + x, 3 - r));
			region.TileManager.DestroyTileAndCreateLoot(null, new Tile(6, 6));
			ICostField costField = region.Entity.Cmp<ICostField>();

			// Four diagonal steps over the wall's end, 3 world units per tile.
			Assert.Equal(4 * Math.Sqrt(2) * 3, ServerUtils.DistancePath(costField, new Tile(1, 1), new Tile(5, 1)), 3);
			Assert.Equal(float.MaxValue, ServerUtils.DistancePath(costField, new Tile(1, 1), new Tile(6, 6)));
		}
	}
}
