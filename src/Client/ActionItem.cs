using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// One button of the ring menu, the action panel or the spell bar: what it shows and what it
	/// does. Its owner fills it, calls Create once it is shown, Update when its source changed and
	/// OnDestroy when it goes away.
	/// </summary>
	public class ActionItem
	{
		public RingMenuItemClient ringItem;
		public RingMenuProviderClient provider;

		public Sprite Icon;
		public bool IsSquaredIcon;
		public ActionButtonCategory Category;
		public ActionButtonOverlay Overlay;
		public int Slot;
		public KeyCode Hotkey;
		public string Count = string.Empty;

		public Action OnLeftClick;
		public Action OnRightClick;
		public Action OnMouseEnter;
		public Action OnMouseExit;
		public Action OnCreate;
		public Action OnUpdate;
		public Action OnDestroy;

		public Func<RingMenuProviderClient, float> GetCooldownProgress = provider => 1f;
		public Func<float> GetProgress = () => 1f;

		/// <summary>Raised with the old and the new states when States changes.</summary>
		public event Action<ActionItem, ActionItemState, ActionItemState> OnStateChanged;

		ActionItemState states;

		public ActionItemState States
		{
			get { return states; }
			set
			{
				var old = states;
				states = value;
				if (old != value && OnStateChanged != null)
					OnStateChanged(this, old, value);
			}
		}

		public bool IsSubMenuItem()
		{
			return ringItem is SubMenuItemClient;
		}

		public void Create()
		{
			if (OnCreate != null)
				OnCreate();
			Update();
		}

		public void Update()
		{
			if (OnUpdate != null)
				OnUpdate();
		}

		/// <summary>Ends the item: runs OnDestroy once and drops the state listeners.</summary>
		public void Destroy()
		{
			var onDestroy = OnDestroy;
			OnDestroy = null;
			OnStateChanged = null;
			if (onDestroy != null)
				onDestroy();
		}
	}
}
