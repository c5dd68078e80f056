/*
 * Shows a sliding panel of the local player's units that stand in terrains owned by someone else,
 * with one tab per such terrain. OnEvilEnable registers with the dependency initializer using a
 * check that the local owner is valid; OnDepEnabled and OnDepDisabled then subscribe and
 * unsubscribe the unit, terrain and hotkey events. Unit events set a dirty flag and defer one
 * rebuild of the tab list. Opening a tab tints it, lets the tab fill the item slots and pick a
 * target height, and EvilUpdate slides the panel toward that height while turning the gears.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client {
	public class RegionPanel : EvilBehaviour, IDepInitialized, IEvilUpdate, UnityEngine.EventSystems.IPointerClickHandler {
		[SerializeField]
		UnityEngine.Object title;
		/// <summary>
		/// After subscribing, the panel is reset and the tabs are built once at once, so units that
		/// existed before the subscriptions are shown without waiting for an event.
		/// </summary>
		void IDepInitialized.OnDepEnabled() {
			GodsCamera.instance.CurrentTerrainChanged += CurrentTerrainChanged;
			UnitClient.OnCreated += UnitsInRegionChanged;
			UnitClient.OnRegionChanged += UnitsInRegionChanged;
			UnitClient.OnOwnerChanged += UnitsInRegionChanged;
			UnitClient.OnDestroyed += UnitsInRegionChanged;
			var inputManager = EvilInputManager.instance;
			if (inputManager != null) {
				var quickMenuInput = inputManager.Get<HotkeyInputMode>();
				if (quickMenuInput != null) {
					quickMenuInput.OnButtonDown += OnButtonDown;
				}
			}
			Clear();
			UpdateUnitsInRegion();
		}

		/// <summary>
		/// Undoes OnDepEnabled; the null checks cover teardown when the camera or input manager
		/// singletons are already gone.
		/// </summary>
		void IDepInitialized.OnDepDisabled() {
			Clear();
			if (GodsCamera.instance != null) {
				GodsCamera.instance.CurrentTerrainChanged -= CurrentTerrainChanged;
			}
			UnitClient.OnCreated -= UnitsInRegionChanged;
			UnitClient.OnRegionChanged -= UnitsInRegionChanged;
			UnitClient.OnOwnerChanged -= UnitsInRegionChanged;
			UnitClient.OnDestroyed -= UnitsInRegionChanged;
			var inputManager = EvilInputManager.instance;
			if (inputManager != null) {
				var quickMenuInput = inputManager.Get<HotkeyInputMode>();
				if (quickMenuInput != null) {
					quickMenuInput.OnButtonDown -= OnButtonDown;
				}
			}
		}

		/// <summary>
		/// A left click on the panel body moves the camera to the next unit of the open tab; other
		/// buttons and a missing tab do nothing.
		/// </summary>
		void UnityEngine.EventSystems.IPointerClickHandler.OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData) {
			if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left) {
				if (currentTab != null) {
					currentTab.JumpToNextUnit();
				}
			}
		}

		/// <summary>
		/// The panel steps toward targetHeight by at most panelSpeed * deltaTime and is clamped so
		/// it stops exactly on it; with y 0, target 100, speed 200 and deltaTime 0.1 it moves 20
		/// per frame and arrives after five frames. The gears turn only while the panel moves, the
		/// direction following sign, and the two small gears turn opposite ways.
		/// </summary>
		void IEvilUpdate.EvilUpdate() {
			if (transform.localPosition.y != targetHeight) {
				float sign = Mathf.Sign(targetHeight - transform.localPosition.y);
				Vector3 pos = transform.localPosition;
				if (sign > 0) {
					pos.y = Mathf.Min(pos.y + panelSpeed * Time.deltaTime, targetHeight);
				}
				else {
					pos.y = Mathf.Max(pos.y - panelSpeed * Time.deltaTime, targetHeight);
				}
				transform.localPosition = pos;
				gearSmall.transform.Rotate(0, 0, sign * gearSmallSpeed * Time.deltaTime);
				gearSmall2.transform.Rotate(0, 0, -sign * gearSmallSpeed * Time.deltaTime);
				gearBig.transform.Rotate(0, 0, -sign * gearBigSpeed * Time.deltaTime);
			}
		}

		public UpgradeToTMPro _title { get { return new UpgradeToTMPro(title); } }

		/// <summary>
		/// Pool of tab objects; its length caps how many terrains can have a tab at once.
		/// </summary>
		public RegionPanelTab[] tabs = new RegionPanelTab[] {
		};

		public RegionPanelItem[] slots;
		/// <summary>
		/// Index 0 is the collapsed height that Clear uses; ShowContent picks heights[(filledSlots
		/// + 3) / 4], so 0 items give index 0, 1 to 4 give 1, and 5 to 8 give 2.
		/// </summary>
		public float[] heights = new float[4];
		public float panelSpeed = 200f;
		public float tabSpeed = 200f;
		public Image gearBig;
		public Image gearSmall;
		public Image gearSmall2;
		public float gearBigSpeed = 150f;
		public float gearSmallSpeed = 300f;
		public Sprite outsideTabIcon;
		public Sprite enemyDungeonTabIcon;
		public Sprite neutralDungeonTabIcon;
		[SerializeField]
		Animator highlight;
		/// <summary>
		/// Active tabs in display order; the tab at position i sits at tabSlots[i + 1].
		/// </summary>
		List<RegionPanelTab> activeTabs = new List<RegionPanelTab>();
		RegionPanelTab currentTab;
		/// <summary>
		/// tabSlots[0] is the hidden x position; tabSlots[i + 1] is the editor x of tabs[i],
		/// captured before the tabs are moved away.
		/// </summary>
		float[] tabSlots;
		float targetHeight;
		/// <summary>
		/// Lets a burst of unit events in one frame schedule a single rebuild.
		/// </summary>
		bool dirtyUnitsInRegion;
		/// <summary>
		/// Done only on the first enable: record tab positions, tuck every tab into the hidden slot
		/// dimmed, and snap the panel to the collapsed height with no animation.
		/// </summary>
		protected override void OnEvilEnable() {
			base.OnEvilEnable();
			if (tabSlots == null) {
				tabSlots = new float[tabs.Length + 1];
				tabSlots[0] = -9f;
				for (int i = 0; i < tabs.Length; i++) {
					tabSlots[i + 1] = tabs[i].transform.localPosition.x;
				}
				for (int i = 0; i < tabs.Length; i++) {
					tabs[i].MoveToImmediately(tabSlots[0]);
					tabs[i].image.color = new Color(0.35f, 0.35f, 0.35f, 1f);
				}
				targetHeight = heights[0];
				var pos = transform.localPosition;
				pos.y = targetHeight;
				transform.localPosition = pos;
			}
			Globals.DepInitializer.InitOnDependency(this, DependencyCheck, DepInitializer.DepEvent.PostSceneInit);
		}

		private bool DependencyCheck() {
			return OwnerClient.Myself != OwnerEn.Invalid;
		}

		protected override void OnEvilDisable() {
			if (Globals.HasInstance()) {
				Globals.DepInitializer.OnDepInitUnityDisable(this);
			}
			base.OnEvilDisable();
		}

		/// <summary>
		/// Empties the title, hides every slot item and sets the collapsed target height;
		/// ShowContent calls it before refilling so items from the previous tab vanish.
		/// </summary>
		public void Clear() {
			if (title != null) {
				_title.s_text(string.Empty);
			}
			for (int i = 0; i < slots.Length; i++) {
				if (slots[i] != null) {
					slots[i].gameObject.SetActive(false);
				}
			}
			MovePanelTo(heights[0]);
		}

		/// <summary>
		/// Opens and highlights the first active tab for the terrain the camera entered; terrains
		/// without a tab are ignored.
		/// </summary>
		void CurrentTerrainChanged() {
			var terrain = GodsCamera.instance.CurrentTerrain;
			for (int i = 0; i < activeTabs.Count; i++) {
				if (activeTabs[i].Terrain == terrain) {
					if (highlight != null) {
						highlight.SetTrigger("Highlight");
					}
					OpenTab(activeTabs[i]);
					break;
				}
			}
		}

		/// <summary>
		/// The this == null test uses Unity's overloaded equality to catch a destroyed panel still
		/// subscribed to the static unit events. Invoke with zero delay defers the rebuild, so many
		/// events give one pass.
		/// </summary>
		void UnitsInRegionChanged(UnitClient u) {
			if (this == null) {
				return;
			}
			if (!dirtyUnitsInRegion) {
				dirtyUnitsInRegion = true;
				Invoke("UpdateUnitsInRegion", 0f);
			}
		}

		void UpdateUnitsInRegion() {
			// Reset first so later events can schedule another pass, even when the early return
			// below fires.
			dirtyUnitsInRegion = false;
			if (this == null) {
				return;
			}
			var newTerrains = new List<EvilTerrain>();
			foreach (var unit in UnitClient.Get(OwnerClient.Myself)) {
				var terrain = EvilTerrain.GetTerrainContaining(unit.transform.position);
				if (terrain != null && OwnerClient.Get(terrain) != OwnerClient.Myself) {
					newTerrains.AddUniqueRef(terrain);
				}
			}
			// Walks backwards because HideTab removes by index. A tab whose terrain is still
			// present keeps its place and that terrain leaves newTerrains, so afterwards
			// newTerrains holds only terrains lacking a tab.
			for (int i = activeTabs.Count - 1; i >= 0; i--) {
				int index = newTerrains.IndexOf(activeTabs[i].Terrain);
				if (index >= 0) {
					newTerrains.RemoveAt(index);
				}
				else {
					HideTab(i);
				}
			}
			// Each new terrain takes the first pool tab not yet active; once every tab is active
			// the inner loop finds none and the terrain gets no tab.
			for (int i = 0; i < newTerrains.Count; i++) {
				for (int j = 0; j < tabs.Length; j++) {
					if (activeTabs.Contains(tabs[j])) {
						continue;
					}
					ShowTab(tabs[j], newTerrains[i]);
					break;
				}
			}
			// A lone tab is parked at the hidden x position; with two or more tabs the first one
			// returns to its normal slot.
			if (activeTabs.Count == 1) {
				activeTabs[0].MoveTo(tabSlots[0]);
			}
			else if (activeTabs.Count > 1) {
				activeTabs[0].MoveTo(tabSlots[1]);
			}
			// Reopening the current tab refreshes its counts; HideTab drops currentTab when its
			// tab went away, and then the first tab is opened instead.
			if (currentTab != null) {
				OpenTab(currentTab);
			}
			else if (activeTabs.Count > 0) {
				OpenTab(activeTabs[0]);
			}
		}

		/// <summary>
		/// The new tab is appended and slides to the slot of its new position; SetAsFirstSibling
		/// draws it behind the earlier tabs.
		/// </summary>
		void ShowTab(RegionPanelTab tab, EvilTerrain terrain) {
			tab.Init(this, terrain);
			activeTabs.Add(tab);
			tab.transform.SetAsFirstSibling();
			tab.MoveTo(tabSlots[activeTabs.Count]);
		}

		/// <summary>
		/// Hiding the selected tab clears the panel and drops the selection. The removed tab slides
		/// to the hidden x, then the tabs after it shift one slot left: hiding B from A, B, C moves
		/// C from tabSlots[3] to tabSlots[2].
		/// </summary>
		void HideTab(int index) {
			if (currentTab == activeTabs[index]) {
				Clear();
				currentTab = null;
			}
			activeTabs[index].MoveTo(tabSlots[0]);
			activeTabs.RemoveAt(index);
			for (int i = index; i < activeTabs.Count; i++) {
				activeTabs[i].MoveTo(tabSlots[i + 1]);
			}
		}

		/// <summary>
		/// Only sets the target; EvilUpdate does the animation.
		/// </summary>
		public void MovePanelTo(float y) {
			targetHeight = y;
		}

		/// <summary>
		/// Every active tab is dimmed to 0.35 grey and the chosen one is shown in full white before
		/// it fills the slots.
		/// </summary>
		public void OpenTab(RegionPanelTab tab) {
			for (int i = 0; i < activeTabs.Count; i++) {
				activeTabs[i].image.color = new Color(0.35f, 0.35f, 0.35f, 1f);
			}
			currentTab = tab;
			currentTab.image.color = new Color(1f, 1f, 1f, 1f);
			currentTab.ShowContent();
		}

		/// <summary>
		/// An outside terrain gets the outside icon whoever owns it; any other terrain gets the
		/// enemy icon when a human owns it, else the neutral icon.
		/// </summary>
		public Sprite GetIcon(EvilTerrain terrain) {
			if (terrain is OutsideTerrain) {
				return outsideTabIcon;
			}
			else if (OwnerClient.Get(terrain).IsHuman()) {
				return enemyDungeonTabIcon;
			}
			else {
				return neutralDungeonTabIcon;
			}
		}

		public bool IsSelected(RegionPanelTab tab) {
			return currentTab == tab;
		}

		/// <summary>
		/// Input already completed by another handler is ignored; each handled button marks the
		/// result Completed, while unknown buttons leave it untouched.
		/// </summary>
		void OnButtonDown(string button, InputResultEvent result) {
			if (result.result == InputResult.Completed) {
				return;
			}
			switch (button) {
				// Every active tab on an outside terrain is opened if needed and jumps to its next
				// unit.
				case "JumpToOutside": {
						for (int i = 0; i < activeTabs.Count; i++) {
							if (activeTabs[i].Terrain is OutsideTerrain) {
								if (activeTabs[i] != currentTab) {
									OpenTab(activeTabs[i]);
								}
								activeTabs[i].JumpToNextUnit();
							}
						}
						result.result = InputResult.Completed;
					}
					break;
				// Moves the camera to the heart of the local player's own throne room, if it has
				// one.
				case "JumpToDungeon": {
						var throneroom = ThroneRoomClient.GetInstance(OwnerClient.Myself);
						if (throneroom != null && throneroom.Heart != null) {
							GodsCamera.instance.MoveCameraTo(throneroom.Heart.transform.position);
						}
						result.result = InputResult.Completed;
					}
					break;
				// Searches forward cyclically for the next tab on an inside terrain owned by
				// someone else; with 4 tabs and current index 2 it checks 3, 0, 1 and stops back
				// at 2. If none matches, the current tab stays and still jumps to its next unit;
				// with no current tab the input is only consumed.
				case "JumpToNextDungeon": {
						int index = activeTabs.IndexOf(currentTab);
						if (index < 0) {
							result.result = InputResult.Completed;
							break;
						}
						for (int i = (index + 1) % activeTabs.Count; i != index; i = (i + 1) % activeTabs.Count) {
							if (activeTabs[i].Terrain is InsideTerrain && OwnerClient.Get(activeTabs[i].Terrain) != OwnerClient.Myself && activeTabs[i] != currentTab) {
								OpenTab(activeTabs[i]);
								break;
							}
						}
						currentTab.JumpToNextUnit();
						result.result = InputResult.Completed;
					}
					break;
				// Same search run backwards; adding Count - 1 before the modulo keeps i
				// non-negative, so from index 0 of 4 it checks 3, 2, 1.
				case "JumpToPreviousDungeon": {
						int index = activeTabs.IndexOf(currentTab);
						if (index < 0) {
							result.result = InputResult.Completed;
							break;
						}
						for (int i = (index + activeTabs.Count - 1) % activeTabs.Count; i != index; i = (i + activeTabs.Count - 1) % activeTabs.Count) {
							if (activeTabs[i].Terrain is InsideTerrain && OwnerClient.Get(activeTabs[i].Terrain) != OwnerClient.Myself && activeTabs[i] != currentTab) {
								OpenTab(activeTabs[i]);
								break;
							}
						}
						currentTab.JumpToNextUnit();
						result.result = InputResult.Completed;
					}
					break;
			}
		}

		/// <summary>
		/// Explicit interface property forwarding to the inherited _Debug_Updater.
		/// </summary>
		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater {
			get {
				return _Debug_Updater;
			}
			set {
				_Debug_Updater = value;
			}
		}
	}
}
