using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The action bar of mouse play (the ring menu replaces it on a gamepad): one ActionButton for
	/// each item of the ActionsProvider on this object, built again when the provider's items
	/// change.
	/// </summary>
	public class ActionsPanel : EvilBehaviour, IEvilUpdate
	{
		[SerializeField] ActionButton buttonPrototype;

		readonly List<ActionButton> buttons = new List<ActionButton>();
		readonly List<ActionItem> shown = new List<ActionItem>();
		ActionsProvider provider;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			provider = GetComponent<ActionsProvider>();
			buttonPrototype.gameObject.SetActive(false);
		}

		protected override void OnEvilDisable()
		{
			Clear();
			base.OnEvilDisable();
		}

		void Clear()
		{
			foreach (var button in buttons)
			{
				if (button == null)
					continue;
				button.DeInit();
				Destroy(button.gameObject);
			}
			buttons.Clear();
			shown.Clear();
		}

		bool ItemsChanged(List<ActionItem> items)
		{
			if (items.Count != shown.Count)
				return true;
			for (int i = 0; i < items.Count; i++)
				if (items[i] != shown[i])
					return true;
			return false;
		}

		public virtual void EvilUpdate()
		{
			if (provider == null || !ItemsChanged(provider.ActionItems))
				return;
			Clear();
			foreach (var item in provider.ActionItems)
			{
				var button = Instantiate(buttonPrototype);
				button.transform.SetParent(transform, false);
				button.gameObject.SetActive(true);
				button.Init(item);
				buttons.Add(button);
				shown.Add(item);
			}
		}
	}
}
