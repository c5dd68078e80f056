/*
 * Ring menu toggle for FillTileInputMode. Each click flips the mode on or off and stops other
 * running modes. The item shows as active while that mode is active or cached active.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public class FillRoomItemClient : RingMenuItemClient
	{
		FillTileInputMode mode;
		
		protected override void EvilAwake()
		{
			base.EvilAwake();
			mode = EvilInputManager.instance.Get<FillTileInputMode>();
		}

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);
			// Lets the menu redraw this item when the mode's active state changes.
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
			// Does nothing when the mode was not found in EvilAwake.
			mode.isActive = !mode.isActive;
			GameInputMode.IfActiveDisableRunningModesExcept<FillTileInputMode>();			
			base.OnClick(provider);
		}

		public override bool IsActive(RingMenuProviderClient provider)
		{
			return mode!=null && GameInputMode.IsActiveOrCachedActive<FillTileInputMode>();
		}
	}
}
