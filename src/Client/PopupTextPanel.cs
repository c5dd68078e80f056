/*
 * Shows short-lived text labels over world points. The static Create methods work only through the
 * one enabled instance and do nothing without it. Each call clones the inactive prototype under
 * the panel and records it as a Popup. Every EvilUpdate destroys expired labels and calls Place
 * for the rest, which lifts the label by rise times the elapsed fraction, projects it to GUI space
 * and fades its alpha from 1 toward 0. Disabling the panel destroys all labels.
 */
using System.Collections.Generic;
using Seltalia.Internal.Client;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Texts that rise above a place in the world and fade: damage numbers, gained resources,
	/// short notes. Each is a copy of the prototype label, kept over its world position.
	/// </summary>
	public class PopupTextPanel : EvilBehaviour, IEvilUpdate
	{
		const float DefaultDuration = 2f;

		/// <summary>
		/// A label follows target while that Transform exists and otherwise stays at position;
		/// start is measured in Time.time.
		/// </summary>
		class Popup
		{
			public GameObject label;
			public Transform target;
			public Vector3 position;
			public float start;
			public float duration;
		}

		static PopupTextPanel instance;

		[SerializeField] GameObject popupPrototype;
		/// <summary>How far a text rises while it is shown, in world units.</summary>
		[SerializeField] float rise = 1.5f;

		readonly List<Popup> popups = new List<Popup>();

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			instance = this;
			// The prototype itself stays hidden; its clones are activated in Create.
			popupPrototype.SetActive(false);
		}

		protected override void OnEvilDisable()
		{
			if (instance == this)
				instance = null;
			foreach (var popup in popups)
				Destroy(popup.label);
			popups.Clear();
			base.OnEvilDisable();
		}

		public static void CreatePopupText(Vector3 position, string text, float duration = DefaultDuration)
		{
			Create(null, position, text, duration);
		}

		public static void CreatePopupText(Transform target, string text, float duration = DefaultDuration)
		{
			// If the target is destroyed later, Place falls back to this spawn position, not to
			// where the target last was.
			Create(target, target.position, text, duration);
		}

		public static void CreateFloatingNumber(Vector3 position, float number, FloatingNumber type)
		{
			Create(null, position, FormatNumber(number, type), DefaultDuration);
		}

		public static void CreateFloatingNumber(Transform target, float number, FloatingNumber type)
		{
			Create(target, target.position, FormatNumber(number, type), DefaultDuration);
		}

		static string FormatNumber(float number, FloatingNumber type)
		{
			// The sign is always shown: 12.4 gives "+12", -3.6 gives "-4", and 0 gives "0".
			var amount = number.ToString("+0;-0;0");
			return LocaManager.GetDirect(Entry(type), "Amount", amount, type.ToString(), amount);
		}

		static Loca.EntryP<FloatingNumber> Entry(FloatingNumber type)
		{
			switch (type)
			{
				case FloatingNumber.Health: return Loca.floating_health;
				case FloatingNumber.Gold: return Loca.floating_gold;
				case FloatingNumber.Mana: return Loca.floating_mana;
				case FloatingNumber.Evilness: return Loca.floating_evilness;
				case FloatingNumber.WorkshopPoints: return Loca.floating_workshop_points;
				case FloatingNumber.CombatLevel: return Loca.floating_combat_level;
				case FloatingNumber.ProductionLevel: return Loca.floating_production_level;
				// Any type not listed above uses the xp entry.
				default: return Loca.floating_xp;
			}
		}

		static void Create(Transform target, Vector3 position, string text, float duration)
		{
			if (instance == null)
				return;
			var label = Instantiate(instance.popupPrototype);
			label.transform.SetParent(instance.transform, false);
			UpgradeToTMPro.FromGameObjectChildren(label).s_text(text);
			label.SetActive(true);
			instance.popups.Add(new Popup { label = label, target = target, position = position, start = Time.time, duration = duration });
			// Placing at once keeps the new label from showing for a frame at the prototype's own
			// spot.
			instance.Place(instance.popups[instance.popups.Count - 1]);
		}

		void Place(Popup popup)
		{
			// The fraction shown so far. With duration 2 and 0.5 s elapsed, t is 0.25, so with
			// rise 1.5 the label sits 0.375 units up at alpha 0.75.
			var t = (Time.time - popup.start) / popup.duration;
			var world = (popup.target != null ? popup.target.position : popup.position) + Vector3.up * (rise * t);
			bool onScreen;
			popup.label.transform.localPosition = EvilUI.WorldToGUIPoint(world, out onScreen);
			popup.label.SetActive(onScreen);
			UpgradeToTMPro.FromGameObjectChildren(popup.label).s_color(new Color(1f, 1f, 1f, 1f - t));
		}

		void IEvilUpdate.EvilUpdate()
		{
			// Walks backwards so RemoveAt does not skip the entry that moves into the freed index.
			for (int i = popups.Count - 1; i >= 0; i--)
			{
				var popup = popups[i];
				if (Time.time - popup.start >= popup.duration)
				{
					Destroy(popup.label);
					popups.RemoveAt(i);
				}
				else
					Place(popup);
			}
		}
	}
}
