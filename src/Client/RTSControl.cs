using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The player's unit selection: which Selectables are selected, which one of them is
	/// sub-selected (the one whose skills the panel shows), highlighting, and the move and attack
	/// orders given to the selected own units.
	/// </summary>
	[RPCClientClass]
	public class RTSControl : EvilBehaviour
	{
		public static RTSControl Instance { get; private set; }
		public static bool HasInstance { get { return Instance != null; } }

		/// <summary>Distance between the units of a formation.</summary>
		public float formationSpacing = 1.5f;
		public GameObject moveEffectPrefab;
		public GameObject attackEffectPrefab;

		public readonly List<Selectable> Selection = new List<Selectable>();
		readonly List<Selectable> highlighted = new List<Selectable>();
		readonly Dictionary<int, List<Selectable>> groups = new Dictionary<int, List<Selectable>>();
		Selectable subSelection;

		public event Action OnSelectionChanged;
		public event Action OnSubSelectionChanged;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			Instance = this;
		}

		protected override void OnEvilDisable()
		{
			if (Instance == this)
				Instance = null;
			base.OnEvilDisable();
		}

		/// <summary>Selects the selectable; with add the selection grows, with toggle a selected one is deselected.</summary>
		public void Select(Selectable selectable, bool add, bool toggle)
		{
			if (selectable != null && toggle && selectable.Selected)
			{
				Deselect(selectable, true);
				return;
			}
			if (!add)
				ClearSelection();
			if (selectable != null && !selectable.Selected && selectable.IsSelectable)
			{
				selectable.Selected = true;
				Selection.Add(selectable);
				if (subSelection == null)
					SetSubSelection(selectable.gameObject);
			}
			SelectionChanged();
		}

		public void Deselect(Selectable selectable, bool notify)
		{
			if (!Selection.Remove(selectable))
				return;
			selectable.Selected = false;
			if (subSelection == selectable)
				SetSubSelection(Selection.Count > 0 ? Selection[0].gameObject : null);
			if (notify)
				SelectionChanged();
		}

		void ClearSelection()
		{
			for (int i = 0; i < Selection.Count; i++)
				if (Selection[i] != null)
					Selection[i].Selected = false;
			Selection.Clear();
			subSelection = null;
		}

		void SelectionChanged()
		{
			if (OnSelectionChanged != null)
				OnSelectionChanged();
		}

		/// <summary>
		/// Selects the unit under the mouse; toggle adds it to or takes it from the selection.
		/// False when there is no unit there.
		/// </summary>
		public bool SelectUnitUnderMouse(bool toggle)
		{
			var go = Picking.instance == null ? null : Picking.instance.selectableUnderMouse;
			var selectable = go == null ? null : go.GetComponent<Selectable>();
			Select(selectable, toggle, toggle);
			return selectable != null;
		}

		static Func<Vector3, bool> OnScreenIn(Rect screenRect)
		{
			return position => GodsCamera.mainCamera != null && screenRect.Contains(GodsCamera.mainCamera.WorldToViewportPoint(position));
		}

		/// <summary>Selects the unit selectables shown inside the screen rectangle (in viewport space).</summary>
		public void SelectGroup(Rect screenRect, bool add)
		{
			SelectGroup(OnScreenIn(screenRect), add);
		}

		/// <summary>Highlights (only) the unit selectables shown inside the screen rectangle (in viewport space).</summary>
		public void HighlightGroup(Rect screenRect)
		{
			HighlightGroup(OnScreenIn(screenRect), false);
		}

		/// <summary>Selects all unit selectables whose position is in the group; with add, in addition to the selection.</summary>
		public void SelectGroup(Func<Vector3, bool> isInGroup, bool add)
		{
			if (!add)
				ClearSelection();
			foreach (var selectable in Selectable.All)
			{
				if (selectable == null || selectable.Selected || !selectable.IsUnitSelectable || !isInGroup(selectable.transform.position))
					continue;
				selectable.Selected = true;
				Selection.Add(selectable);
			}
			if (subSelection == null && Selection.Count > 0)
				SetSubSelection(Selection[0].gameObject);
			SelectionChanged();
		}

		/// <summary>Highlights the unit selectables whose position is in the group; with add, in addition to those highlighted.</summary>
		public void HighlightGroup(Func<Vector3, bool> isInGroup, bool add)
		{
			if (!add)
			{
				for (int i = 0; i < highlighted.Count; i++)
					if (highlighted[i] != null)
						highlighted[i].Highlighted = false;
				highlighted.Clear();
			}
			foreach (var selectable in Selectable.All)
			{
				if (selectable == null || selectable.Highlighted || !selectable.IsUnitSelectable || !isInGroup(selectable.transform.position))
					continue;
				selectable.Highlighted = true;
				highlighted.Add(selectable);
			}
		}

		/// <summary>Highlights (only) the unit selectable under the mouse.</summary>
		public void HighlightUnitUnderMouse()
		{
			var go = Picking.instance == null ? null : Picking.instance.selectableUnderMouse;
			var under = go == null ? null : go.GetComponent<Selectable>();
			HighlightGroup(position => false, false);
			if (under != null && under.IsUnitSelectable)
			{
				under.Highlighted = true;
				highlighted.Add(under);
			}
		}

		/// <summary>Stores the selection as the numbered group; with onlyAdd the group keeps its members too.</summary>
		public void StoreGroup(int slot, bool onlyAdd)
		{
			StoreGroup(slot, Selection, onlyAdd);
		}

		public void StoreGroup(int slot, List<Selectable> members, bool onlyAdd)
		{
			List<Selectable> group;
			if (!groups.TryGetValue(slot, out group) || !onlyAdd)
				groups[slot] = group = new List<Selectable>();
			foreach (var member in members)
				if (member != null && !group.Contains(member))
					group.Add(member);
		}

		/// <summary>Selects the numbered group; moveCamera also looks at its first member.</summary>
		public void LoadGroup(int slot, bool moveCamera)
		{
			List<Selectable> group;
			if (!groups.TryGetValue(slot, out group))
				return;
			group.RemoveAll(s => s == null);
			ClearSelection();
			foreach (var member in group)
			{
				member.Selected = true;
				Selection.Add(member);
			}
			if (Selection.Count > 0)
				SetSubSelection(Selection[0].gameObject);
			SelectionChanged();
			if (moveCamera && group.Count > 0 && GodsCamera.instance != null)
				GodsCamera.instance.MoveCameraTo(group[0].transform.position);
		}

		/// <summary>Forgets the selectable in the groups and as sub-selection, e.g. when it goes away.</summary>
		public void RemoveFromGroups(Selectable selectable)
		{
			highlighted.Remove(selectable);
			foreach (var group in groups.Values)
				group.Remove(selectable);
			if (subSelection == selectable)
			{
				subSelection = null;
				if (OnSubSelectionChanged != null)
					OnSubSelectionChanged();
			}
		}

		public bool IsSubSelected(Component unit)
		{
			return unit != null && subSelection != null && subSelection.gameObject == unit.gameObject;
		}

		public void SetSubSelection(GameObject go)
		{
			var selectable = go == null ? null : go.GetComponent<Selectable>();
			if (selectable == subSelection)
				return;
			subSelection = selectable;
			if (OnSubSelectionChanged != null)
				OnSubSelectionChanged();
		}

		/// <summary>Sub-selects the next selected unit, after the last one the first.</summary>
		public void AdvanceSubSelection()
		{
			if (Selection.Count == 0)
				return;
			int index = subSelection == null ? -1 : Selection.IndexOf(subSelection);
			SetSubSelection(Selection[(index + 1) % Selection.Count].gameObject);
		}

		/// <summary>
		/// The order a click on the object gives the selected units: Attack for an enemy,
		/// Interact for something they can work with, Move otherwise.
		/// </summary>
		public OrderType OrderIfClickedOn(GameObject target)
		{
			if (target == null)
				return OrderType.Move;
			if (OwnerClient.AreEnemies(OwnerClient.Get(target), OwnerClient.Myself))
				return OrderType.Attack;
			if (NOMClient.Instance != null && NOMClient.Instance.HasComponent(UtilsClient.GetServerEntityId(target), InteractableComponentId))
				return OrderType.Interact;
			return OrderType.Move;
		}

		/// <summary>Synch id of the server's Interactable component.</summary>
		const ushort InteractableComponentId = 43241;

		/// <summary>Orders the selected own units to what is under the mouse: an enemy or interactable object, else the ground.</summary>
		public void GiveOrder(bool attack, bool replace, bool track)
		{
			if (Picking.instance == null)
				return;
			var target = Picking.instance.SelectableUnderMousePrecise;
			if (OrderIfClickedOn(target) != OrderType.Move)
				GiveOrder(target.transform.position, attack, replace, track, target.transform);
			else
				GiveOrder(Picking.instance.positionWalkHeightUnderMouse, attack, replace, track);
		}

		/// <summary>
		/// Orders the selected own units to the position, in a square formation around it; with a
		/// target they attack an enemy or follow a friend. Without replace the order is queued.
		/// With track the formation keeps the units' order of the selection.
		/// </summary>
		public void GiveOrder(Vector3 position, bool attack, bool replace, bool track, Transform target = null)
		{
			var units = new List<Selectable>();
			for (int i = 0; i < Selection.Count; i++)
				if (Selection[i] != null && Selection[i].Owner == OwnerClient.Myself)
					units.Add(Selection[i]);
			if (units.Count == 0)
				return;
			if (!track)
				units.Sort((a, b) => (a.transform.position - position).sqrMagnitude.CompareTo((b.transform.position - position).sqrMagnitude));

			var targetPos = position.ToPos();
			if (target != null)
			{
				var type = OrderIfClickedOn(target.gameObject);
				if (type == OrderType.Move)
					type = OrderType.Follow;
				for (int i = 0; i < units.Count; i++)
					RRtsControlledActivity.SetOrder(units[i], type, targetPos, target.gameObject, !replace);
				return;
			}

			int columns = Mathf.CeilToInt(Mathf.Sqrt(units.Count));
			for (int i = 0; i < units.Count; i++)
			{
				var offset = new Pos((i % columns - (columns - 1) * 0.5f) * formationSpacing, (i / columns - (columns - 1) * 0.5f) * formationSpacing);
				RRtsControlledActivity.MoveOrder(units[i], targetPos, offset, 1f, attack, !replace);
			}
		}

		/// <summary>Shows where an order of the player goes.</summary>
		[RPCTarget]
		static void PlayMoveEffect(Pos position, GameObject target, OrderType type)
		{
			if (Instance == null)
				return;
			var prefab = type == OrderType.Attack || type == OrderType.MoveAttack ? Instance.attackEffectPrefab : Instance.moveEffectPrefab;
			if (prefab == null)
				return;
			var effect = (GameObject)Instantiate(prefab, target != null ? target.transform.position : Picking.GetGroundPosition(position), Quaternion.identity);
			Destroy(effect, 2f);
		}
	}
}
