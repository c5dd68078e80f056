/*
 * Keeps a bitmap of the tiles an entity can reach within ten steps of its current tile, so
 * IsInRange can answer with a single bit test. DoCalculate floods outward from the entity's tile
 * through the cells FillDiggedMap sets, refusing steps onto door-blocked tiles, and stores one
 * 32-bit row per Z offset. The map is rebuilt when the entity strays beyond the rescan radius from
 * the last scan tile, on region change, on dug-state changes in the region and on door lock
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
{

	public class PathDistanceTracker : IComponent, IComponentCreationCallback, IValidatableObject, IDebugInfo
	{
		/// <summary>
		/// One pending flood step: index is the row (Z offset plus ten), shift is the bit in that
		/// row, and remaining is how many more steps may follow.
		/// </summary>
		private struct FloodEntry
		{
			public int index;
			public int shift;
			public int remaining;
		}

		public Entity Entity
		{
			get;
			private set;
		}

		[Persist]
		[Description("Allowed air-distance in m from the last scan position until a rescan occurs. -1 means 'auto' which tries to find distance based on existance of other brain componentns like DistanceBasedWanderer or GuardPosition")]
		private float moveRadiusUntilRescan = -1;

		private const int tilesRangeToScan = 10;

		private float moveRadiusUntilRescanSq;

		/// <summary>
		/// Twenty-one rows, one per Z offset from -10 to +10; bit 15 of a row is the scan tile's X
		/// column, and higher bits hold smaller X.
		/// </summary>
		private int[] data = new int[(tilesRangeToScan * 2 + 1)];
		private Tile from = Tile.Invalid;

		private float _debug_creationTime;


		public void OnEndCreate(bool isNewCreated)
		{
			if(isNewCreated)
			{
				// Auto radius takes the wanderer's distance, else the guard distance, else the
				// aggro radius when that distance is zero; the result is then raised to at least
				// 6, so 4 becomes 6.
				if(this.moveRadiusUntilRescan == -1)
				{
					DistanceBasedWanderer wanderer = Entity.Cmp<DistanceBasedWanderer>();
					if(wanderer != null)
					{
						this.moveRadiusUntilRescan = wanderer.distance;
					}
					else
					{
						GuardPosition guard = Entity.Cmp<GuardPosition>();
						if(guard != null)
						{
							this.moveRadiusUntilRescan = guard.AllowedDistanceFromGuardPoint;
							if(this.moveRadiusUntilRescan == 0 && Entity.Combat != null)
							{
								this.moveRadiusUntilRescan = Entity.Combat.AggroRadius;
							}
						}
					}
				}

				this.moveRadiusUntilRescan = Math.Max(6f, this.moveRadiusUntilRescan);


				Entity.Location.OnTileChanged.Register(OnTileChanged);
				Entity.OnRegionChanged.Register(OnRegionChanged);
				DoorManager.Instance.OnDoorLockedStateChanged.Register(this.Calculate);
			}

			this.moveRadiusUntilRescanSq = this.moveRadiusUntilRescan * this.moveRadiusUntilRescan;

			OnRegionChanged(null);
		}

		private void OnRegionChanged(Region oldRegion)
		{
			if(oldRegion != null && oldRegion.TileManager != null)
			{
				TileManager.TileDiggedStatusChanged.Unregister(Calculate);
			}
			if(Entity.Region != null && Entity.Region.TileManager != null)
			{
				TileManager.TileDiggedStatusChanged.Register0_NonSerialized(this.Calculate);
			}

			Calculate();
		}

		private void OnTileChanged(Tile oldTile)
		{
			Pos pos = this.from.Center;
			// Rescans only once the entity leaves the squared radius around the last scan tile's
			// centre; with radius 6 (squared 36), moving 7 m away (49) triggers a rescan.
			if(!pos.InRangeSq(Entity.Location.Position, this.moveRadiusUntilRescanSq))
			{
				this.Calculate();
			}
		}

	
		private void Calculate()
		{
			System.Diagnostics.Stopwatch sw = new Stopwatch();
			sw.Start();

			DoCalculate();

			this._debug_creationTime = (float)(sw.ElapsedTicks / (double)Stopwatch.Frequency);
		}

		public string Test()
		{
			Stopwatch sw = new Stopwatch();
			sw.Start();

			for(int i=0;i<10000;i++)
			{
				DoCalculate();
			}

			// Ten thousand runs: seconds times 1000 divided by 10000 is seconds times 0.1, the
			// average milliseconds per run.
			return string.Format("{0:0.000} ms", .1 * sw.ElapsedTicks / Stopwatch.Frequency);
		}

		public static string PrintMap(int[] map)
		{
			string s = string.Empty;
			for(int i = map.Length-1;i>=0;i--)
			{
				string s1 = System.Convert.ToString(map[i], 2);
				while(s1.Length < 32)
				{
					s1 = '0' + s1;
				}
				System.Console.WriteLine(s1);
				LoggingBase<IComponent>.Info(s1);
				s += s1 + "\n";
			}
			return s;
		}

		private void DoCalculate()
		{
			from = this.Entity.Location.Tile;


			// The old bitmap is cleared first, so without a tile field the map stays empty and
			// only the scan tile itself counts as in range, through the equality check in
			// IsInRange.
			Array.Clear(data, 0, data.Length);
			int[] access = new int[data.Length];
			TileFieldAccess tileField = TileExtensionsServer.GetTileField(this.from);
			if(tileField == null)
			{
				return;
			}
			tileField.internalData.FillDiggedMap(access, this.from);

			Queue<FloodEntry> queue = new Queue<FloodEntry>();
			// The start tile sits at row tilesRangeToScan and bit 15 of that row, so each row
			// covers columns X-16..X+15 around it.
			queue.Enqueue(new FloodEntry() { index = tilesRangeToScan, shift = 15, remaining = tilesRangeToScan });

			DoorManager dm = DoorManager.Instance;

			// Breadth-first: each step costs one from remaining, so a cell's first dequeue carries
			// its largest budget. A cell is marked on dequeue, and a neighbour is queued only if
			// its access bit is set, it is unmarked and no door blocks it.
			while(queue.Count > 0)
			{
				FloodEntry entry = queue.Dequeue();
				int check = 1 << entry.shift;
				data[entry.index] |= check;

				if(entry.remaining > 0)
				{
					//left
					if((access[entry.index] & (check >> 1)) != 0 && (data[entry.index] & (check >> 1)) == 0 && !dm.IsBlockedByDoor(this.from.X + (15 - entry.shift) + 1, this.from.Z + tilesRangeToScan - entry.index))
					{
						queue.Enqueue(new FloodEntry() { index = entry.index, shift = entry.shift - 1, remaining = entry.remaining - 1 });
					}

					//right
					if((access[entry.index] & (check << 1)) != 0 && (data[entry.index] & (check << 1)) == 0 && !dm.IsBlockedByDoor(this.from.X + (15 - entry.shift) - 1, this.from.Z + tilesRangeToScan - entry.index))
					{
						queue.Enqueue(new FloodEntry() { index = entry.index, shift = entry.shift + 1, remaining = entry.remaining - 1 });
					}
					//up
					if(entry.index > 0 && (access[entry.index - 1] & check) != 0 && (data[entry.index - 1] & check) == 0 && !dm.IsBlockedByDoor(this.from.X + (15 - entry.shift), this.from.Z + tilesRangeToScan - entry.index + 1))
					{
						queue.Enqueue(new FloodEntry() { index = entry.index - 1, shift = entry.shift, remaining = entry.remaining - 1 });
					}

					//down
					if(entry.index + 1 < data.Length && (access[entry.index + 1] & check) != 0 && (data[entry.index + 1] & check) == 0 && !dm.IsBlockedByDoor(this.from.X + (15 - entry.shift), this.from.Z + tilesRangeToScan - entry.index - 1))
					{
						queue.Enqueue(new FloodEntry() { index = entry.index + 1, shift = entry.shift, remaining = entry.remaining - 1 });
					}
				}
			}
		}

		public bool IsInRange(Tile tile)
		{
			if(this.from == Tile.Invalid)
			{
				Calculate();
			}

			if(tile == this.from)
				return true;

			// x and z are the scan tile minus the target, so a target one lower in X lands in bit
			// 16; offsets beyond ten lie outside the scan and return false.
			int x = this.from.X - tile.X;
			int z = this.from.Z - tile.Z;
			if(x < -tilesRangeToScan || x > tilesRangeToScan)
			{
				return false;
			}
			if(z < -tilesRangeToScan || z > tilesRangeToScan)
			{
				return false;
			}

			int row = this.data[tilesRangeToScan + z];
			int pos = 1 << (x + 15);
			return (row & pos) != 0;
		}

		public int _Debug_GetMemoryUsage()
		{
			return 128;
		}

		public float _Debug_GetCreationTime()
		{
			return this._debug_creationTime;
		}
	}
}
