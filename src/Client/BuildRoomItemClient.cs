/*
 * Ring menu entry for picking a room type to build. Clicking arms BuildRoomMode with the synched
 * room template and sets the mode's per-tile gold cost from that template's RRoom component.
 * IsActive reports whether the mode is on with this room.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[RPCTarget]
	public class BuildRoomItemClient : RingMenuItemClient
	{
		[SynchFrom] Template room;
		BuildRoomMode mode;

		protected override void EvilAwake()
		{
			base.EvilAwake();
			mode = EvilInputManager.instance.Get<BuildRoomMode>();
		}

		protected override void EvilStart()
		{
			base.EvilStart();
			
			// Shows the room's per-tile gold cost as this item's Gold.
			if(room!=null) this.GetOrAddComponent<BuildCostClient>().Gold = room.Cmp<RRoom>().GetValue<float>("GoldCostPerTile");
		}

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);
			if(mode!=null) mode.ModeActiveOrCachedActiveChanged += RaiseStateChanged;
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			if(mode!=null) mode.ModeActiveOrCachedActiveChanged -= RaiseStateChanged;
			base.UnregisterStateChanged(provider);
		}

		public override void OnClick(RingMenuProviderClient provider)
		{
			if(mode==null) return;

			// Drops any pending selection before the room type or the active state changes.
			mode.ClearSelection();

			// Toggles when the same room is clicked again; otherwise it switches off, swaps the
			// type, then switches on.
			if(mode.RoomType==room) mode.isActive = !mode.isActive;
			else {
				mode.isActive = false;
				mode.RoomType = room;
				mode.isActive = true;
			}
			GameInputMode.IfActiveDisableRunningModesExcept<BuildRoomMode>();
			
			// The cost is recomputed after the toggle; a null RoomType gives 0.
			if(mode.RoomType==null)	mode.CostPerTile = 0;
			else mode.CostPerTile = mode.RoomType.Cmp<RRoom>().GetValue<float>("GoldCostPerTile");

			base.OnClick(provider);
		}

		public override bool IsActive(RingMenuProviderClient provider)
		{
			return mode!=null && GameInputMode.IsActiveOrCachedActive<BuildRoomMode>() && mode.RoomType==room;
		}
	}
}
