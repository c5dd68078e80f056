/*
 * Merges the items that several ring menu providers hold in one slot into a single ring menu
 * entry, keeping ringItems and providers as parallel lists so that ringItems[i] is always queried
 * with providers[i]. CreateMultiSkillItem builds the entry on its own GameObject and copies its
 * display data from the first item. State queries fold the per-entry answers together, and Icon
 * shows one entry chosen by BestIndex. OnClick takes one of three paths: it gathers every skill
 * into an attack cast mode, or casts one shared skill item for every provider, or forwards the
 * click entry by entry.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	/// <summary>
	/// A ring menu item that combines the items of one slot from several providers into a single entry
	/// and forwards state queries, clicks and cooldowns to them.
	/// </summary>
	public class MultiSkillItem : RingMenuItemClient
	{
		/// <summary>
		/// When true, the entries act as one attack: the icon shared by the most entries is shown,
		/// and a click collects all of their skills into attack cast mode.
		/// </summary>
		public bool useGenericAttack;

		/// <summary>
		/// Most loops run over ringItems and index providers with the same i, so both lists are
		/// expected to have the same length.
		/// </summary>
		private List<RingMenuItemClient> ringItems = new List<RingMenuItemClient>();
		private List<RingMenuProviderClient> providers = new List<RingMenuProviderClient>();

		public static MultiSkillItem CreateMultiSkillItem(List<RingMenuItemClient> ringItems, List<RingMenuProviderClient> providers)
		{
			var result = new GameObject("MultiSkillItem").AddComponent<MultiSkillItem>();
			result.gameObject.MakeTemp();

			// Both lists are kept by reference, not copied.
			result.ringItems = ringItems;
			result.providers = providers;

			// With no entries, the title, template and hotkey stay unset and Icon returns null.
			if (ringItems.Count > 0)
			{
				result.Title = ringItems[0].Title;
				result.Description = ringItems[0].Description;
				result.Category = ringItems[0].Category;
				result.Overlay = ringItems[0].Overlay;
				result.menuItemAvailable = ringItems[0].menuItemAvailable;
				result.Template = ringItems[0].Template;
				result.hotkeyId = ringItems[0].hotkeyId;
			}

			return result;
		}

		/// <summary>
		/// For the generic attack, picks the first entry whose icon is shared by the most entries;
		/// the best count starts at 1 and must be beaten strictly, so if all icons differ, index 0
		/// stays. Example with icons A, B, B: i=0 has count 1 and does not win; i=1 has count 2 and
		/// wins; i=2 ties at 2 and does not replace it, giving 1.
		/// </summary>
		private int BestIndex
		{
			get
			{
				int bestIndex = 0;
				if (useGenericAttack)
				{
					int count = 1;
					for (int i = 0; i < ringItems.Count; i++)
					{
						int sameIconCount = 0;
						Sprite sprite = ringItems[i].Icon(providers[i]);
						for (int j = 0; j < ringItems.Count; j++)
						{
							if (ringItems[j].Icon(providers[j]) == sprite)
							{
								sameIconCount++;
							}
						}

						if (sameIconCount > count)
						{
							count = sameIconCount;
							bestIndex = i;
						}
					}
				}
				else if (ringItems.Count > 0 && ringItems[0] is IRtsSkillTwoIconsClient)
				{
					// For two-icon items, returns the first entry that does not use its
					// alternative icon, or 0 if every entry does.
					for (int k = 0; k < ringItems.Count; k++)
					{
						IRtsSkillTwoIconsClient client = ringItems[k] as IRtsSkillTwoIconsClient;
						if (client != null && !client.UseAlternativeIcon(providers[k]))
						{
							return k;
						}
					}

					return 0;
				}

				return bestIndex;
			}
		}

		/// <summary>
		/// The provider argument is ignored; each entry gets its own paired provider.
		/// </summary>
		public override Sprite Icon(RingMenuProviderClient provider = null)
		{
			if (ringItems.Count > 0)
			{
				int index = BestIndex;
				return ringItems[index].Icon(providers[index]);
			}

			return null;
		}

		/// <summary>
		/// Hidden only when every entry is hidden; with no entries the result is true, and
		/// IsDisabled and IsActive below follow the same rule.
		/// </summary>
		public override bool IsHidden(RingMenuProviderClient provider)
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				if (!ringItems[i].IsHidden(providers[i]))
				{
					return false;
				}
			}

			return true;
		}

		public override bool IsGolden(RingMenuProviderClient provider)
		{
			return false;
		}

		public override bool IsDisabled(RingMenuProviderClient provider)
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				if (!ringItems[i].IsDisabled(providers[i]))
				{
					return false;
				}
			}

			return true;
		}

		public override bool IsActive(RingMenuProviderClient provider)
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				if (!ringItems[i].IsActive(providers[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Every entry's state change is re-raised as this item's own; EvilDestroy removes the
		/// handlers and skips entries that already compare as null.
		/// </summary>
		protected override void EvilStart()
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				ringItems[i].StateChanged += RaiseStateChanged;
			}
		}

		protected override void EvilDestroy()
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				if (ringItems[i] != null)
				{
					ringItems[i].StateChanged -= RaiseStateChanged;
				}
			}

			base.EvilDestroy();
		}

		/// <summary>
		/// Registration is forwarded with each entry's own provider, not the one passed in.
		/// </summary>
		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				ringItems[i].RegisterStateChanged(providers[i]);
			}
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				ringItems[i].UnregisterStateChanged(providers[i]);
			}
		}

		public override void OnClick(RingMenuProviderClient provider)
		{
			if (ringItems.Count == 0)
			{
				return;
			}

			if (useGenericAttack)
			{
				SkillCastMode skillCastMode = EvilInputManager.instance.Get<SkillCastMode>();

				// Cast mode is switched off while its skill list is rebuilt and switched on again
				// at the end.
				if (skillCastMode.isActive)
				{
					skillCastMode.isActive = false;
				}

				skillCastMode.isAttack = true;
				// Attack is the default cursor; each item with a custom cursor overrides it, so
				// the last such item decides.
				skillCastMode.Cursor = CursorEn.Attack;
				skillCastMode.skills.Clear();

				for (int i = 0; i < ringItems.Count; i++)
				{
					RtsSkillItemClient item = ringItems[i] as RtsSkillItemClient;
					// Entries that are not skill items, or that have no paired provider, are
					// skipped.
					if (item == null || i >= providers.Count)
					{
						continue;
					}

					SkillClient skill = item.GetSkill(providers[i]);
					if (skill == null)
					{
						continue;
					}

					skillCastMode.skills.Add(skill);

					if (item.UseCustomCursor)
					{
						skillCastMode.Cursor = item.CustomCursor;
					}
				}

				skillCastMode.isActive = true;
				return;
			}

			// This path is taken when the first entry is a skill item and every later entry is
			// that same object and not a two-icon item; its skill is then looked up once per
			// provider.
			RtsSkillItemClient firstItem = ringItems[0] as RtsSkillItemClient;
			if (firstItem != null)
			{
				// all cards reference the same skill item -> simple executor
				bool sameItem = true;
				for (int i = 1; i < ringItems.Count; i++)
				{
					if (ringItems[i] != firstItem)
					{
						sameItem = false;
						break;
					}

					if (ringItems[i] is IRtsSkillTwoIconsClient)
					{
						sameItem = false;
						break;
					}
				}

				if (sameItem)
				{
					List<SkillClient> skills = ListPool<SkillClient>.Get();
					LocaManager.Translation error = LocaManager.Translation.Null;

					for (int i = 0; i < ringItems.Count; i++)
					{
						SkillClient skill = firstItem.GetSkill(providers[i]);
						if (skill == null)
						{
							continue;
						}

						// A toggleable skill that is already running is cancelled instead of cast
						// again.
						if (skill.IsToggleable && skill.IsRunning)
						{
							RSkill.Cancel(skill);
							continue;
						}

						// A Valid translation means the skill cannot be cast from that provider;
						// only the first such message is kept.
						LocaManager.Translation cannotBeCast = skill.CanBeCast(providers[i].gameObject);

						if (cannotBeCast.Valid)
						{
							if (error.IsNull)
							{
								error = cannotBeCast;
							}
						}
						else
						{
							skills.AddUniqueRef(skill);
						}
					}

					if (skills.Count > 0)
					{
						// The first collected skill decides the path: self-target skills run at
						// once, passing whether the Menu key is held. Otherwise cast mode opens
						// with the item's custom cursor if it has one, else Attack for a standard
						// attack and Uncast for other skills.
						if (skills[0].IsSelfTarget)
						{
							RSkill.ExecuteAll(skills.ToArray(), new SkillClient.SkillData(), Input.GetKey(KeyCode.Menu));
						}
						else
						{
							SkillCastMode skillCastMode = EvilInputManager.instance.Get<SkillCastMode>();
							skillCastMode.isAttack = skills[0].IsStandardAttackAction;
							skillCastMode.Cursor = !firstItem.UseCustomCursor ? (!skills[0].IsStandardAttackAction ? CursorEn.Uncast : CursorEn.Attack) : firstItem.CustomCursor;
							skillCastMode.skills.Clear();
							skillCastMode.skills.AddRange(skills);
							skillCastMode.isActive = true;
						}
					}

					ListPool<SkillClient>.Free(ref skills);
					return;
				}
			}

			// Entries that are not two-icon items are clicked right away. The two-icon items are
			// clicked afterwards; if their UseAlternativeIcon answers differ, those showing the
			// alternative icon are left out. Example with answers false, true, false: the answers
			// differ, so only entries 0 and 2 are clicked.
			List<IRtsSkillTwoIconsClient> multiSkillTwoIcons = ListPool<IRtsSkillTwoIconsClient>.Get();
			try
			{
				bool needSingleIconSelection = false;
				bool? firstIconSelection = null;
				for (int i = 0; i < ringItems.Count; i++)
				{
					IRtsSkillTwoIconsClient twoIcons = ringItems[i] as IRtsSkillTwoIconsClient;
					// Null is added for other entries so that indices still line up with
					// providers.
					multiSkillTwoIcons.Add(twoIcons);

					if (twoIcons == null)
					{
						ringItems[i].OnClick(providers[i]);
						continue;
					}

					if (firstIconSelection == null)
					{
						firstIconSelection = twoIcons.UseAlternativeIcon(providers[i]);
						continue;
					}

					if (firstIconSelection.Value != twoIcons.UseAlternativeIcon(providers[i]))
					{
						needSingleIconSelection = true;
					}
				}

				for (int i = 0; i < multiSkillTwoIcons.Count; i++)
				{
					if (multiSkillTwoIcons[i] == null)
					{
						continue;
					}

					if (needSingleIconSelection && multiSkillTwoIcons[i].UseAlternativeIcon(providers[i]))
					{
						continue;
					}

					multiSkillTwoIcons[i].OnClick(providers[i]);
				}
			}
			finally
			{
				// The pooled list is returned even if one of the clicks throws.
				ListPool<IRtsSkillTwoIconsClient>.Free(ref multiSkillTwoIcons);
			}
		}

		public override void OnRightClick(RingMenuProviderClient provider)
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				ringItems[i].OnRightClick(providers[i]);
			}
		}

		/// <summary>
		/// True only when every entry reports dependencies in research, and also true when there
		/// are no entries.
		/// </summary>
		public override bool AreDependenciesInResearch()
		{
			for (int i = 0; i < ringItems.Count; i++)
			{
				if (!ringItems[i].AreDependenciesInResearch())
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// The highest progress among the entries wins, and the result is 0 with no entries; for
		/// example, 0.2 and 0.7 give 0.7.
		/// </summary>
		public override float GetCooldownProgress(RingMenuProviderClient provider)
		{
			float progress = 0;

			for (int i = 0; i < ringItems.Count; i++)
			{
				progress = Mathf.Max(progress, ringItems[i].GetCooldownProgress(providers[i]));
			}

			return progress;
		}

		/// <summary>
		/// The first entry whose provider is a sub-selected unit fills the effects. Failing that,
		/// entry 0 fills them, except in generic attack mode, where they stay empty.
		/// </summary>
		public override void UpdateMouseOverEffects(MouseOver mouseOver)
		{
			mouseOver.Effects = string.Empty;

			for (int i = 0; i < Mathf.Min(providers.Count, ringItems.Count); i++)
			{
				UnitClient unit = providers[i] != null ? providers[i].GetComponent<UnitClient>() : null;

				if (unit == null)
				{
					continue;
				}

				if (RTSControl.Instance.IsSubSelected(unit))
				{
					ringItems[i].UpdateMouseOverEffects(mouseOver);
					return;
				}
			}

			if (!useGenericAttack && ringItems.Count > 0)
			{
				ringItems[0].UpdateMouseOverEffects(mouseOver);
			}
		}
	}
}
