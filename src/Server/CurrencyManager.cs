/*
 * Generic base for per-owner currency managers whose storage is a room component of type TRoom,
 * with T as the concrete subclass so the static GetInstance returns it already typed. Storage
 * queries walk every TRoom component belonging to this manager's owner, and a tile counts as
 * player-usable storage exactly when a TRoom room covers it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server
	{
	public abstract class CurrencyManager<T, TRoom> : CurrencyManagerBase, IComponentCreationCallback
		where T : CurrencyManager<T, TRoom>
		where TRoom : IRoomStorage
		{
		protected CurrencyManager() {}

		public override Type RoomType { get { return typeof(TRoom); } }

		public static new T GetInstance(OwnerEn owner)
			{
			return ManagerComponentHelper.GetInstance<T>(owner);
			}

		protected override void OnCarriedPutdown(EvilHandPickup sender)
			{
			CarriedTreasure carried = sender.Entity.Cmp<CarriedTreasure>();
			if (carried == null) return;
			float remaining = carried.Current;

			// DoDropCarried lowers remaining as it places currency; the carried component is
			// destroyed afterwards either way, so any amount left above zero is only reported by
			// the assertion.
			DoDropCarried(sender, ref remaining);
			Assert(remaining <= 0, "DoDropCarried must be able to completely drop all currency (aborting drops of resources are not implemented yet. Tell Dana.)");

			World.Destroy(carried);
			}

		public override IEnumerable<IRoomStorage> AllStorageRooms 
			{
			get { return World.CmpList<TRoom>(Entity.Owner).Cast<IRoomStorage>(); }
			}

		public override IEnumerable<Tile> AllStorageTiles
			{
			get
				{
				foreach (var room in World.CmpList<TRoom>(Entity.Owner))
					foreach (var t in room.StorageTiles)
						yield return t;
				}
			}

		protected override bool IsPlayerUsableStorage(Tile tile)
			{
			return Room.Get<TRoom>(tile) != null;
			}
		}
	}
