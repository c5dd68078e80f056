/*
 * A pooled tab bound to one terrain that slides horizontally toward a target x. When opened it
 * lists the local player's units in that terrain, grouped by icon with counts in the panel's
 * slots, and keeps that unit list for JumpToNextUnit, so jumping does nothing until the tab has
 * been shown.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client {
	public class RegionPanelTab : EvilBehaviour, IEvilUpdate, IPointerClickHandler {
		/// <summary>
		/// Same clamped stepping as the panel height but horizontal with panel.tabSpeed; nothing
		/// moves before Init sets the panel.
		/// </summary>
		void IEvilUpdate.EvilUpdate() {
			if (panel != null) {
				if (transform.localPosition.x != targetWidth) {
					float sign = targetWidth - transform.localPosition.x;
					Vector3 pos = transform.localPosition;
					if (sign > 0) {
						pos.x = Mathf.Min(pos.x + panel.tabSpeed * Time.deltaTime, targetWidth);
					}
					else {
						pos.x = Mathf.Max(pos.x - panel.tabSpeed * Time.deltaTime, targetWidth);
					}
					transform.localPosition = pos;
				}
			}
		}

		public Image image;
		public EvilTerrain Terrain {
			get;
			private set;
		}
		RegionPanel panel;
		float targetWidth;
		/// <summary>
		/// Starts at -1 so the first jump lands on index 0.
		/// </summary>
		int nextUnit = -1;
		List<UnitClient> units = new List<UnitClient>();
		/// <summary>
		/// Resets the jump cycle and unit list because a pooled tab is reused for other terrains.
		/// </summary>
		public void Init(RegionPanel panel, EvilTerrain terrain) {
			this.panel = panel;
			Terrain = terrain;
			image.sprite = panel.GetIcon(terrain);
			nextUnit = -1;
			units.Clear();
		}

		public void MoveTo(float x) {
			targetWidth = x;
		}

		public void MoveToImmediately(float x) {
			var pos = transform.localPosition;
			pos.x = x;
			transform.localPosition = pos;
		}

		public void ShowContent() {
			panel.Clear();
			if (Terrain == null || panel == null) {
				return;
			}
			var playerStats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Get(Terrain), false);
			var playerName = playerStats != null ? playerStats.PlayerName : string.Empty;
			// Without a localized name the raw object name is shown in asterisks; otherwise the
			// localized text gets PlayerName filled with the owner's name, empty when no stats
			// exist.
			panel._title.s_text(Terrain.Name.Equals(Loca.Null) ? ("*" + Terrain.name + "*") : LocaManager.GetDirect(Terrain.Name, "PlayerName", playerName));
			units.Clear();
			// Units are counted per icon; each distinct icon enters the queue once, keyed by the
			// multiSelectOrder of its first unit. Units without an icon are skipped and are not
			// jumpable.
			var icons = new Dictionary<Sprite, int>();
			var sorted = new PriorityQueue<Sprite>();
			foreach (var unit in UnitClient.Get(OwnerClient.Myself)) {
				if (Terrain != EvilTerrain.GetTerrainContaining(unit.transform.position)) {
					continue;
				}
				var sprite = unit.icon;
				if (sprite == null) {
					continue;
				}
				int count;
				if (icons.TryGetValue(sprite, out count)) {
					icons[sprite] = count + 1;
				}
				else {
					icons.Add(sprite, 1);
					sorted.Add(sprite, unit.multiSelectOrder);
				}
				units.Add(unit);
			}
			int index;
			// Fills slots in queue order until icons or slots run out; index ends as the number of
			// filled slots, and extra icons are not shown.
			for (index = 0; sorted.Count > 0 && index < panel.slots.Length; index++) {
				var sprite = sorted.Pop();
				panel.slots[index].icon.sprite = sprite;
				panel.slots[index]._count.s_text(icons[sprite].ToString());
				panel.slots[index].gameObject.SetActive(true);
			}
			panel.MovePanelTo(panel.heights[(index + 3) / 4]);
		}

		public void JumpToNextUnit() {
			if (units.Count == 0) {
				return;
			}
			// Wraps around: with 3 units and nextUnit 2 the next index is 0. A destroyed entry
			// uses up its step without moving the camera.
			nextUnit = (nextUnit + 1) % units.Count;
			if (units[nextUnit] != null) {
				GodsCamera.instance.MoveCameraTo(units[nextUnit].transform.position);
			}
		}
		/// <summary>
		/// A left click opens this tab and jumps the camera to its next unit.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData) {
			if (eventData.button == PointerEventData.InputButton.Left) {
				if (panel != null) {
					panel.OpenTab(this);
					JumpToNextUnit();
				}
			}
		}
		public bool IsSelected {
			get {
				return panel != null && panel.IsSelected(this);
			}
		}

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
