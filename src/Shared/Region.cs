/*
 * Regions sit side by side along X, RegionTileDistance tiles apart. Index lookups divide the X
 * coordinate, so tile X 2500 gives region 2, whose Position is tile (2000, 0). The remaining types
 * are marker and option attributes for RPC classes and methods.
 */
using System;
using SeltaliaAsync.Evil;

namespace Seltalia.Shared
{
	public struct RegionShared
	{
		public const int RegionTileDistance = 1000;
		public const float RegionMeterDistance = (float)RegionTileDistance*Tile.SIZE;

		public readonly int Index;
		public readonly Tile Position;
		public readonly Tile Size;

		public RegionShared (int index, Tile size)
		{
			Index = index;
			Position = new Tile (index * RegionTileDistance, 0);
			Size = size;
		}

		public static int TileToRegionIndex(Tile tile)
		{
			// Integer division truncates toward zero, so tile X -500 also gives region 0.
			return tile.X / RegionTileDistance;
		}

		public static int PosToRegionIndex(Pos pos)
		{
			// The float cast truncates the same way, using the region width in meters.
			return (int)(pos.X / RegionMeterDistance);
		}
	}

	public class RPCServerClassAttribute : Attribute
	{
	}

	public class RPCClientClassAttribute : Attribute
	{
	}

	public class RPCTargetAttribute : Attribute
	{
		public readonly SpecialRPC SpecialRpcID;
		public readonly bool ReceiverRequired;

		public RPCTargetAttribute()
		{
			this.SpecialRpcID = SpecialRPC.NeverUseThis;
			this.ReceiverRequired = false;
		}

		/// <summary>
		/// ReceiverRequired keeps its default of false here.
		/// </summary>
		public RPCTargetAttribute(SpecialRPC specialRPC)
		{
			this.SpecialRpcID = specialRPC;
		}
		
		public RPCTargetAttribute(bool receiverRequired)
		{
			this.SpecialRpcID = SpecialRPC.NeverUseThis;
			this.ReceiverRequired = receiverRequired;
		}

		public RPCTargetAttribute(SpecialRPC specialRPC, bool receiverRequired)
		{
			this.SpecialRpcID = specialRPC;
			this.ReceiverRequired = receiverRequired;
		}
	}
}
