/*
 * Tutorial marker that shows its Image components only while the game is unpaused, input is
 * keyboard and mouse, and every configured Condition holds, and that then positions itself over a
 * target. Each EvilUpdate evaluates the conditions and toggles the images only when visibility
 * changes. While shown, it places itself over relativeTo (found again by relativeToPath when
 * lost), over the tutorial's dynamic target, or over a region panel tab. Pause events from
 * NetworkClient update visibility at once; the handler is subscribed on enable and removed on
 * disable. A condition may cache, in its value field, a GameObject found once by name.
 */
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using TeamUtility.IO;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class TutorialMarker : EvilBehaviour, IEvilUpdate
	{
		public Vector3 offset;

		[SerializeField]
		[HideInInspector]
		public bool relativeToCurrentTutorialDynamicTarget;
		public RelativeToEn relativeToSelection = RelativeToEn.Object;
		public GameObject relativeTo;
		public string relativeToPath;
		public enum RelativeToEn
		{
			Object,
			CurrentTutorialDynamicTarget,
			RegionTab,
		}

		[Serializable]
		public class Condition
		{
			/// <summary>
			/// When: the marker needs this condition to hold. Unless: it needs the condition to
			/// fail.
			/// </summary>
			public NegateEn showTutorialMarker = NegateEn.When;
			public ConditionEn type;
			public enum NegateEn
			{
				When,
				Unless,
			}
			public enum ConditionEn
			{
				HasTutorialFlag,
				GameObjectExists,
				HasUnitType,
				IsSelected,
				CameraIsInRegion,
				SkillCastModeActive,
				SkillIsReady,
				GameObjectIsActive,
				RegionTabIsPresent,
				HasNotification,
			}
			public GameObject value;
			public bool useDynamicTargetAsValue = false;
			/// <summary>
			/// Used as the object name to find, and directly as the tutorial flag or unit type
			/// string by those condition types.
			/// </summary>
			public string valueString;
			[NonSerialized]
			public int findCount;
		}
		public Condition[] conditions;

		bool showing;
		bool gamePaused;

		/// <summary>
		/// Registry of enabled markers, added to on enable and removed from on disable.
		/// </summary>
		static List<TutorialMarker> all = new List<TutorialMarker>();

		protected override void OnEvilEnable()
		{
			all.Add(this);
			showing = false;
			// Images start hidden and are only shown once an update finds the conditions met.
			UpdateImagesVisible(false);
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.OnPausedGame += OnPause;
		}

		protected override void OnEvilDisable()
		{
			all.Remove(this);
			showing = false;
			UpdateImagesVisible(false);
			if (NetworkClient.Instance != null)
				NetworkClient.Instance.OnPausedGame -= OnPause;
		}

		void OnPause(bool paused)
		{
			gamePaused = paused;
			// Unity's null check guards against the handler running on a destroyed marker.
			if (this != null)
			{
				UpdateImagesVisible(!paused && showing && InputAdapter.inputDevice == InputDevice.KeyboardAndMouse);
			}
		}

		public void EvilUpdate()
		{
			Profiler.BeginSample("AreConditionsFullfilled");
			// Short-circuiting skips the condition checks entirely while paused or on another
			// input device.
			var nowShowing = !gamePaused && InputAdapter.inputDevice == InputDevice.KeyboardAndMouse && AreConditionsFullfilled();
			Profiler.EndSample();
			if (nowShowing != showing)
			{
				showing = nowShowing;
				Profiler.BeginSample("UpdateImagesVisible");
				UpdateImagesVisible(nowShowing);
				Profiler.EndSample();
			}

			if (showing)
			{
				Profiler.BeginSample("UpdatePosition");
				UpdatePosition();
				Profiler.EndSample();
			}
		}

		void UpdateImagesVisible(bool show)
		{
			foreach (var image in this.CmpAll<Image>(true))
				image.enabled = show;
		}

		[ContextMenu("Remember RelativeToPath")]
		private void OnValidate()
		{
			if (relativeTo != null)
			{
				string path = GameObjectUtil.GetPath(null, relativeTo);
				if (path != relativeToPath)
				{
					relativeToPath = path;
					UtilsClient.SetEvilDirty(this);
				}
			}
		}

		private RegionPanelTab FindRegionPanelTab(EvilTerrain terrain)
		{
			// Panels are looked up once and cached, so panels created later are not searched.
			if (panels == null)
				panels = UnityEngine.Object.FindObjectsOfType<RegionPanel>();

			for (int i = 0; i < panels.Length; i++)
			{
				if (panels[i].tabs != null)
				{
					for (int tabI = 0; tabI < panels[i].tabs.Length; tabI++)
					{
						var tab = panels[i].tabs[tabI];
						if (tab.Terrain == terrain)
							return tab;
					}
				}
			}
			return null;
		}

		void UpdatePosition()
		{
			var rectTransform = GetComponent<RectTransform>();
			var target = relativeTo;
			// The lookup result is written back to relativeTo, so Find runs only while the
			// reference is null.
			if (target == null && !string.IsNullOrEmpty(relativeToPath))
				target = GameObject.Find(relativeToPath);
			relativeTo = target;
			if (relativeToCurrentTutorialDynamicTarget || relativeToSelection == RelativeToEn.CurrentTutorialDynamicTarget)
			{
				target = TutorialManagerClient.GetDynamicTarget();
			}
			else if (relativeToSelection == RelativeToEn.RegionTab && target != null && target.GetComponent<EvilTerrain>() != null)
			{
				var tab = FindRegionPanelTab(target.GetComponent<EvilTerrain>());
				if (tab == null)
					target = null;
				else
				{
					// A tab's child named Frame is preferred as the anchor over the tab itself.
					var frame = tab.transform.FindChild("Frame");
					if (frame != null)
						target = frame.gameObject;
					else
						target = tab.gameObject;
				}
			}
			if (target != null)
			{
				// A UI target is matched by world position and then shifted by offset's x and y. A
				// world-space target is projected to a GUI point with the anchors pinned to the
				// bottom-left corner.
				var canvasTarget = target.transform as RectTransform;
				if (canvasTarget != null)
				{
					rectTransform.position = canvasTarget.position;
					if (this.offset != Vector3.zero)
						rectTransform.anchoredPosition += (Vector2)this.offset;
				}
				else
				{
					rectTransform.anchorMin = Vector2.zero;
					rectTransform.anchorMax = Vector2.zero;
					bool isBehind;
					rectTransform.anchoredPosition = EvilUI.WorldToGUIPoint(target.transform.position + this.offset, out isBehind);
				}
			}
			else
				rectTransform.anchoredPosition = this.offset;
		}

		RegionPanel[] panels; 

		bool AreConditionsFullfilled()
		{
			if (!this.enabled)
				return false;
			// A null or empty conditions array counts as fulfilled.
			if (this.conditions == null)
				return true;

			for (int i = 0; i < this.conditions.Length; ++i)
			{
				var c = conditions[i];
				// Example: an Unless condition whose check returns true gives true != false, so
				// the marker is hidden.
				if (IsConditionFullfilled(c) != (c.showTutorialMarker == Condition.NegateEn.When))
					return false;
			}
			return true;
		}

		bool IsConditionFullfilled(Condition c)
		{
			var value = c.useDynamicTargetAsValue ? TutorialManagerClient.GetDynamicTarget() : c.value;
			// If there is no dynamic target, the marker's own relativeTo is used instead.
			if (value == null && c.useDynamicTargetAsValue)
			{
				value = relativeTo;
			}
			// Only one name lookup is made per condition. A found object is cached in c.value, and
			// a miss is not retried because findCount stays at one.
			if (!c.useDynamicTargetAsValue && c.findCount == 0 && value == null && !string.IsNullOrEmpty(c.valueString))
			{
				c.findCount++;
				value = GameObject.Find(c.valueString);
				c.value = value;
			}

			switch (c.type)
			{
			case Condition.ConditionEn.HasTutorialFlag:
				return TutorialManagerClient.HasTutorialFlag(c.valueString);
			case Condition.ConditionEn.GameObjectExists:
				return value != null;
			case Condition.ConditionEn.HasUnitType:
				// True if the local player has at least one enabled unit of this type.
				return UnitTypeClient.CountEnabled(c.valueString, OwnerClient.Myself) > 0;
			case Condition.ConditionEn.IsSelected:
				if (value == null)
					return false;
				else
				{
					// Regions count as selected through their panel tab. Other objects count if
					// they are in the RTS selection, or are the dungeon's selected room or that
					// room's selected workstation.
					var terrain = value.GetComponent<EvilTerrain>();
					if (terrain != null)
					{
						var panel = FindRegionPanelTab(terrain);
						return panel != null && panel.IsSelected;
					}
					else
					{
						if (RTSControl.Instance != null && RTSControl.Instance.Selection != null)
						{
							var s = value.GetComponent<Selectable>();
							if (s != null && RTSControl.Instance.Selection.Contains(s))
								return true;
						}

						if (EvilInputManager.instance != null)
						{
							var dungeonMode = EvilInputManager.instance.Get<DungeonInputMode>();
							if (dungeonMode != null)
							{
								var room = dungeonMode.SelectedRoom;
								if (room != null)
								{
									if (room.gameObject == value)
										return true;

									var rooms = room as RoomWithWorkstationsClient;
									if (rooms != null && rooms.SelectedWorkstation != null && rooms.SelectedWorkstation.gameObject == value)
										return true;
								}
							}
						}

						return false;
					}
				}
			case Condition.ConditionEn.CameraIsInRegion:
				{
					var targetRegion = value == null ? null : value.GetComponent<EvilTerrain>();
					if (targetRegion == null)
					{
						Fail(this, "value reference {0} in CameraIsInRegion condition of {1} needs a EvilTerrain component. Consult Rowan.", value, this);
						return false;
					}

					// Compares by reference against the terrain the camera currently shows.
					return GodsCamera.instance.CurrentTerrain == targetRegion;
				}
			case Condition.ConditionEn.SkillCastModeActive:
				{
					var castMode = EvilInputManager.instance == null ? null : EvilInputManager.instance.Get<SkillCastMode>();
					if (castMode == null)
						return false;
					if (!castMode.isActive)
						return false;
					// Without a value, any active cast mode satisfies the condition.
					if (value == null)
						return true;
					var skill = value.GetComponent<SkillClient>();
					if (skill == null)
					{
						Fail(this, "RelativeTo reference {0} in SkillCastModeActive condition of {1} needs a SkillClient component. Consult Rowan.", value, this);
						return false;
					}
					for (int i = 0; i < castMode.skills.Count; ++i)
					{
						if (castMode.skills[i] == skill)
							return true;
					}
					return false;
				}
			case Condition.ConditionEn.SkillIsReady:
				{
					if (value == null)
						return false;
					var skill = value.GetComponent<SkillClient>();
					if (skill == null)
					{
						Fail(this, "RelativeTo reference {0} in SkillIsReady condition of {1} needs a SkillClient component. Consult Rowan.", value, this);
						return false;
					}
					// A skill counts as ready once its remaining cooldown is zero or below.
					return skill.CooldownRemaining <= 0;
				}
			case Condition.ConditionEn.GameObjectIsActive:
				if (value == null)
					return false;
				else
					return value.activeInHierarchy;
			case Condition.ConditionEn.RegionTabIsPresent:
				{
					if (value == null)
						return false;
					var terrain = value.GetComponent<EvilTerrain>();
					if (terrain == null)
						return false;
					var panel = FindRegionPanelTab(terrain);
					return panel != null;
				}
			case Condition.ConditionEn.HasNotification:
				{
					if (value == null)
						return false;
					var notificationLog = value.GetComponent<NotificationLog>();
					if (notificationLog == null)
						return false;
					return notificationLog.notifications.Count > 0;
				}
			default:
				// Condition types not handled here never hide the marker.
				return true;
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
