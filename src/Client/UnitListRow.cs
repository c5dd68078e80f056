/*
 * Keeps one UI row in sync with a single unit: its name, health and energy bars, current activity,
 * combat and production levels, and whether the pickup button shows. EvilStart hooks the SetDirty
 * overloads onto events from the unit, its brain data, its hand-pickup component and the camera.
 * Those events only raise a flag, and EvilUpdate repaints the whole row once when it finds the
 * flag set. EvilDestroy removes the same handlers. Pickup hands the unit to the local player's
 * hand.
 */
using Seltalia.Shared;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class UnitListRow : EvilBehaviour, IEvilUpdate
	{
		public UnitClient unit;
		public JumpToObjectButton jumper;
		public Image portrait;

		/// <summary>
		/// Each text target is serialized as a plain Object, and its getter wraps it in a new
		/// UpgradeToTMPro on every access.
		/// </summary>
		[SerializeField]
		private Object unitName;
		public UpgradeToTMPro _unitName { get { return new UpgradeToTMPro(unitName); } }
		public Image health;
		public GameObject energyAll;
		public Image energy;
		public Animator thoughtAnimator;
		public Image thoughtBubble;

		[SerializeField]
		private Object thoughtText;
		public UpgradeToTMPro _thoughtText { get { return new UpgradeToTMPro(thoughtText); } }
		public GameObject combatLevelAll;

		[SerializeField]
		private Object combatLevel;
		public UpgradeToTMPro _combatLevel { get { return new UpgradeToTMPro(combatLevel); } }
		public GameObject productionLevelAll;

		[SerializeField]
		private Object productionLevel;
		public UpgradeToTMPro _productionLevel { get { return new UpgradeToTMPro(productionLevel); } }
		public GameObject pickupButtonAll;

		/// <summary>
		/// Set by any subscribed event and consumed by EvilUpdate, so several events in one frame
		/// cost a single repaint.
		/// </summary>
		private bool dirty;

		private int bubbleEnabledId;

		CommonBrainDataClient data;
		EvilHandPickupClient ehpc;

		protected override void EvilStart()
		{
			// The parameter hash is cached once so SetBool does not hash the name on every
			// repaint.
			bubbleEnabledId = Animator.StringToHash("enabled");

			if (unit != null)
			{
				unit.OnNameSuffixChanged += SetDirty;
				unit.ActivityChanged += SetDirty;
				unit.HealthChanged += SetDirty;
				unit.EnergyChanged += SetDirty;
				unit.OnUnitRegionChanged += SetDirty;
				data = unit.GetComponent<CommonBrainDataClient>();
				if (data != null)
				{
					data.OnLevelChanged += SetDirty;
				}
				ehpc = unit.GetComponent<EvilHandPickupClient>();
				if (ehpc != null)
				{
					ehpc.OnPickupChanged += SetDirty;
				}

				portrait.sprite = unit.icon;
				jumper.Target = unit.gameObject;

				// Forcing the flag and updating at once fills the row before its first frame
				// instead of leaving prefab defaults.
				SetDirty();
				EvilUpdate();
			}

			// The camera-mode hook is added even without a unit, because it affects whether the
			// pickup button shows.
			if (GodsCamera.instance != null)
			{
				GodsCamera.instance.OnModeChanged += SetDirty;
			}
		}

		protected override void EvilDestroy()
		{
			if (unit != null)
			{
				unit.OnNameSuffixChanged -= SetDirty;
				unit.ActivityChanged -= SetDirty;
				unit.HealthChanged -= SetDirty;
				unit.EnergyChanged -= SetDirty;
				unit.OnUnitRegionChanged -= SetDirty;
				if (data != null)
				{
					data.OnLevelChanged -= SetDirty;
				}
				if (ehpc != null)
				{
					ehpc.OnPickupChanged -= SetDirty;
				}
			}

			if (GodsCamera.instance != null)
			{
				GodsCamera.instance.OnModeChanged -= SetDirty;
			}

			base.EvilDestroy();
		}

		/// <summary>
		/// The overloads only match the delegate signatures of the different events; each ignores
		/// its arguments.
		/// </summary>
		private void SetDirty()
		{
			dirty = true;
		}

		private void SetDirty(UnitClient arg1, ActivityInfo arg2, ActivityInfo arg3)
		{
			dirty = true;
		}

		private void SetDirty(UnitClient obj)
		{
			dirty = true;
		}

		private void SetDirty(EvilTerrain obj)
		{
			dirty = true;
		}

		private void SetDirty(GodsCamera.CameraStatus arg1, OwnerEn arg2)
		{
			dirty = true;
		}

		public void EvilUpdate()
		{
			if (!dirty)
			{
				return;
			}

			// The flag is cleared before the unit check, so a row whose unit is gone returns
			// quietly instead of retrying every frame.
			dirty = false;

			// Unity's bool conversion also treats a destroyed unit as false, not just a null
			// reference.
			if (!unit)
			{
				return;
			}

			_unitName.s_text(unit.FullName);

			// The divisor is at least 1, so MaxHealth 0 with NiceHealth 0 gives 0 instead of
			// dividing by zero.
			health.fillAmount = unit.NiceHealth / System.Math.Max(1f, unit.MaxHealth);
			// Units with no maximum energy hide the bar, and the fill is computed only when the
			// division is defined.
			energyAll.SetActive(unit.MaxEnergy > 0f);
			if (unit.MaxEnergy > 0f)
			{
				energy.fillAmount = unit.Energy / unit.MaxEnergy;
			}

			ActivityInfo activityInfo = unit.ActivityInfo;
			Sprite activityIcon = ThoughtBubble.GetActivityIcon(activityInfo.ActivityType);
			if (activityIcon != null)
			{
				thoughtBubble.sprite = activityIcon;
				thoughtAnimator.SetBool(bubbleEnabledId, true);
			}
			else
			{
				thoughtAnimator.SetBool(bubbleEnabledId, false);
			}

			Loca.Entry ae = unit.ActivityInfo.ActivityDescription;
			if (!string.IsNullOrEmpty(ae.id))
			{
				// The evil-hand activity shows as idle once the unit is no longer held or has hit
				// the floor.
				if (ae.id == Loca.activity_evil_hand.id && ehpc != null)
				{
					if (!ehpc.IsPickedUp || ehpc.hitFloor)
					{
						ae = Loca.activity_idle;
					}
				}

				_thoughtText.s_text(LocaManager.Get(ae));
			}
			else
			{
				_thoughtText.s_text(string.Empty);
			}

			if (data != null)
			{
				combatLevelAll.SetActive(data.HasCombatLevel);
				// Levels are stored from zero and shown one higher: CombatLevel 3 shows "4", and
				// 10 shows a coloured "11".
				if (data.CombatLevel == 10)
				{
					_combatLevel.s_text("<color=#CA9E2A>11</color>");
				}
				else
				{
					_combatLevel.s_text((data.CombatLevel + 1).ToString());
				}

				productionLevelAll.SetActive(data.HasProductionLevel);
				if (data.ProductionLevel == 10)
				{
					_productionLevel.s_text("<color=#CA9E2A>11</color>");
				}
				else
				{
					_productionLevel.s_text((data.ProductionLevel + 1).ToString());
				}
			}

			pickupButtonAll.SetActive(CanPickup());
		}

		private bool CanPickup()
		{
			// Pickup is offered only while the cached camera status is DungeonMine.
			if (GodsCamera.instance == null || GodsCamera.instance.CameraStatusCached != GodsCamera.CameraStatus.DungeonMine)
			{
				return false;
			}

			ActivityTypeEn activityType = unit.ActivityInfo.ActivityType;
			// && binds tighter than ||, so carried units are always excluded, while
			// Training_Upgrade units are excluded only for a non-Horde faction with known player
			// stats.
			if (activityType == ActivityTypeEn.EvilHandCarried ||
				activityType == ActivityTypeEn.Training_Upgrade && PlayerStatsClient.Instance != null && PlayerStatsClient.Instance.CurrentFaction != PlayerFaction.Horde)
			{
				return false;
			}

			// The unit must also stand on terrain owned by the local player.
			EvilTerrain terrain = EvilTerrain.GetTerrainContaining(unit.transform.position);
			return terrain != null && OwnerClient.IsMine(terrain);
		}

		/// <summary>
		/// Does nothing without a unit or without the local hand.
		/// </summary>
		public void Pickup()
		{
			if (unit == null)
			{
				return;
			}

			if (EvilHand.MyHand == null)
			{
				return;
			}

			EvilHand.MyHand.TryPickup(unit.gameObject, false);
		}
	}
}
