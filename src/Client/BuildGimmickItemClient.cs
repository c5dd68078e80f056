/*
 * Ring menu entry that arms BuildGimmickInputMode with the synched gimmick template and shows as
 * active while that mode is on with the same template. It also copies the template's build cost
 * onto a BuildCostClient for display. The mode is fetched once in EvilAwake and reused by every
 * later method, and each of them does nothing when it is null.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class BuildGimmickItemClient : RingMenuItemClient
	{
		[SynchFrom]
		Template gimmick;

		BuildGimmickInputMode mode;

		protected override void EvilAwake()
		{
			base.EvilAwake();
			mode = EvilInputManager.instance.Get<BuildGimmickInputMode>();
		}

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);
			// Re-raises state whenever the mode's active or cached-active flag flips, so the menu
			// reads IsActive again.
			if(mode!=null) mode.ModeActiveOrCachedActiveChanged += RaiseStateChanged;
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			if(mode!=null) mode.ModeActiveOrCachedActiveChanged -= RaiseStateChanged;
			base.UnregisterStateChanged(provider);
		}

		protected override void EvilStart()
		{
			base.EvilStart();
			if(gimmick!=null) {
				// Gold, Mana and WorkshopPoints are filled only when the template carries an
				// RBuildCost component; otherwise the added component keeps its defaults.
				var mine = this.GetOrAddComponent<BuildCostClient>();
				var refComp = gimmick.Cmp<RBuildCost>();
				if(refComp!=null) {
					mine.Gold = refComp.GetValue<float>("Gold");
					mine.Mana = refComp.GetValue<float>("Mana");
					mine.WorkshopPoints = refComp.GetValue<int>("WorkshopPoints");
				}
			}
		}


		protected override bool EnoughResources() => !BuildCostClient.CanBuild(gimmick).Valid;

		public override void OnClick(RingMenuProviderClient provider)
		{
			if(mode==null) return;

			// Clicking the gimmick that is already selected toggles the mode. A different gimmick
			// is swapped in with the mode switched off first and back on afterwards, so the
			// activation sees the new template.
			if(mode.Template==gimmick) mode.isActive = !mode.isActive;
			else {
				mode.isActive = false;
				mode.Template = gimmick;
				mode.isActive = true;
			}
			GameInputMode.IfActiveDisableRunningModesExcept<BuildGimmickInputMode>();
			base.OnClick(provider);
		}

		public override bool IsActive(RingMenuProviderClient provider)
		{
			return mode!=null && GameInputMode.IsActiveOrCachedActive<BuildGimmickInputMode>() && mode.Template==gimmick;
		}
	}
}
