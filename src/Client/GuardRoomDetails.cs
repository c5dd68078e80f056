/*
 * Shows a guard room's guard count as text and as a fill bar, along with the icons of its guarding
 * monsters. Init subscribes to the room's change event. The handler only sets a flag, and the next
 * EvilUpdate rebuilds the panel, so several changes within one frame cause a single rebuild. Close
 * removes the subscription and destroys the panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class GuardRoomDetails : DetailsContainer, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{
		[SerializeField]
		private UnityEngine.Object guardsValue;
		[SerializeField]
		private Image guardsBar;
		[SerializeField]
		private Transform guardingMonstersPosition;

		/// <summary>
		/// There are three slot-grid prefabs for small, medium and large guard counts. Their names
		/// suggest slot capacities, but the true count is whatever each prefab's slots list holds.
		/// </summary>
		[SerializeField]
		private GuardingMonstersDetails guardingMonsters3Prefab;
		[SerializeField]
		private GuardingMonstersDetails guardingMonsters12Prefab;
		[SerializeField]
		private GuardingMonstersDetails guardingMonsters36Prefab;

		private GuardRoomClient guardRoom;
		private GuardingMonstersDetails currentGuardMonsters;
		private bool dirty = false;

		void IEvilUpdate.EvilUpdate()
		{
			if (dirty)
			{
				dirty = false;
				UpdateUI();
			}
		}

		/// <summary>
		/// Wraps the serialized text object in a new UpgradeToTMPro on each access.
		/// </summary>
		private UpgradeToTMPro _guardsValue { get { return new UpgradeToTMPro(guardsValue); } }

		public override void Init(GameObject go)
		{
			guardRoom = go.GetComponent<GuardRoomClient>();
			if (guardRoom != null)
			{
				guardRoom.OnGuardingMonstersChanged += SetDirty;
				UpdateUI();
			}
		}

		private void SetDirty()
		{
			dirty = true;
		}

		/// <summary>
		/// The slot grid is destroyed and instantiated again on every refresh, not updated in
		/// place.
		/// </summary>
		private void UpdateUI()
		{
			if (guardRoom != null)
			{
				_guardsValue.s_text(guardRoom.GuardingMonsters.Length.ToString() + " / " + (int)guardRoom.Capacity);
				guardsBar.fillAmount = (float)guardRoom.GuardingMonsters.Length / (int)guardRoom.Capacity;

				if (currentGuardMonsters != null)
				{
					Destroy(currentGuardMonsters.gameObject);
				}

				// Counts 0 to 3 use the small prefab, 4 to 12 the medium one and 13 or more the
				// large one.
				if (guardRoom.GuardingMonsters.Length < 4)
				{
					currentGuardMonsters = Instantiate(guardingMonsters3Prefab);
				}
				else if (guardRoom.GuardingMonsters.Length < 13)
				{
					currentGuardMonsters = Instantiate(guardingMonsters12Prefab);
				}
				else
				{
					currentGuardMonsters = Instantiate(guardingMonsters36Prefab);
				}

				currentGuardMonsters.transform.SetParent(guardingMonstersPosition, false);

				// If there are more monsters than slots, the extra ones are not shown. For
				// example, 40 guards in a 36-slot grid show the first 36.
				int guardingMonsterCount = Mathf.Min(guardRoom.GuardingMonsters.Length, currentGuardMonsters.slots.Count);

				int slotIndex = 0;
				// slotIndex only advances for monsters that have a UnitClient, so those without
				// one leave no gap. Every slot after the last filled one is hidden.
				for (int i = 0; i < guardingMonsterCount; i++)
				{
					UnitClient unit = guardRoom.GuardingMonsters[i].GetComponent<UnitClient>();
					if (unit != null)
					{
						currentGuardMonsters.slots[slotIndex].sprite = unit.icon;
						currentGuardMonsters.slots[slotIndex].GetOrAddComponent<JumpToObjectButton>().Target = unit.gameObject;
						slotIndex++;
					}
				}

				for (int i = slotIndex; i < currentGuardMonsters.slots.Count; i++)
				{
					currentGuardMonsters.slots[i].gameObject.SetActive(false);
				}
			}
		}

		public override void Close()
		{
			if (guardRoom != null)
			{
				guardRoom.OnGuardingMonstersChanged -= SetDirty;
			}
			Destroy(gameObject);
		}

		#region Debugging
		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }
		#endregion
	}
}
