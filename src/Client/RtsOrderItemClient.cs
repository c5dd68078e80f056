/*
 * Dispatches a click by the synced order kind. Move switches on the input manager's move-to mode
 * after a short delay, and attack starts the provider's default attack skill. Stop and hold send
 * the order with a zero position and play the order sound, and any other kind falls back to base
 * handling.
 */
namespace Seltalia.Client
{
	using Seltalia.Shared;
	using SeltaliaCommon;
	using UnityEngine;

	/// <summary>
	/// Client: Simple order itemtype which triggers order mode if clicked
	/// </summary>
	public class RtsOrderItemClient : RingMenuItemClient
	{
		[SynchFrom(42992)]
		private OrderType order;

		public override bool IsDisabled(RingMenuProviderClient provider)
		{
			// Also disabled when the provider stands on terrain owned by the local player; with a
			// null provider only the base check counts.
			return base.IsDisabled(provider) ||
			       provider != null && OwnerClient.IsMine(provider.transform.position.ToPos().GetTerrainContaining());
		}

		public override void OnClick(RingMenuProviderClient provider)
		{
			switch (this.order)
			{
				case OrderType.Move:
					// Invoke finds MoveTo by its name after 0.1 seconds, so renaming MoveTo breaks
					// this call without a compile error.
					this.Invoke("MoveTo", 0.1F);
					break;
				case OrderType.Attack:
					{
						SkillMasterClient skillMaster = ((Component)provider).GetComponent<SkillMasterClient>();
						provider.Assert(skillMaster != null, "Provider {0} does not have a SkillMasterClient but is trying to execute {1}", provider, this.order);

						if (skillMaster != null && skillMaster.DefaultAttackSkill != null)
						{
							skillMaster.DefaultAttackSkill.StartExecute(provider.gameObject);
						}
						break;
					}
				case OrderType.Stop:
					{
						RRtsControlledActivity.SetOrder(provider, OrderType.Stop, Pos.Zero, null, false);
						SoundManager.PlaySound(null, "ui_unit_order");
						break;
					}
				case OrderType.Hold:
					{
						RRtsControlledActivity.SetOrder(provider, OrderType.Hold, Pos.Zero, null, false);
						SoundManager.PlaySound(null, "ui_unit_order");
						break;
					}
				default:
					base.OnClick(provider);
					break;
			}
		}

		private void MoveTo()
		{
			MoveToMode mode = EvilInputManager.instance.Get<MoveToMode>();
			// The mode is only switched on here, never off; if it is already active, nothing
			// changes.
			if (mode.isActive)
			{
				return;
			}

			mode.isActive = true;
		}
	}
}
