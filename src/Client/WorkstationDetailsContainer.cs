/*
 * Base for room panels that show workstations as cards across pages of fixed slots. Subclasses
 * supply Room and Workstations, register per-workstation events through OnWorkstationsChanged and
 * call UpdateWorkstations when the shared dirty flag is set. Init subscribes to selection changes
 * and picks a starting workstation and page. Each redraw destroys and rebuilds the current page's
 * cards, wires clicks to Room.SetSelectedWorkstation and per-frame progress callbacks, updates the
 * arrows and page text, and highlights the selected card. Page buttons and events only set the
 * flag; the subclass's update loop does the redraw.
 */
using System.Collections.Generic;
using Seltalia.Shared;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public abstract class WorkstationDetailsContainer : DetailsContainer
	{
		[SerializeField]
		private Image leftArrow;
		[SerializeField]
		private Image rightArrow;
		[SerializeField]
		private Object pagesText;
		private UpgradeToTMPro _pagesText { get { return new UpgradeToTMPro(pagesText); } }

		/// <summary>
		/// Zero-based, and the page size is workstationPositions.Length.
		/// </summary>
		protected int page = 0;
		private int maxPages = 0;

		/// <summary>
		/// One parent transform per card slot on a page.
		/// </summary>
		[SerializeField]
		protected Transform[] workstationPositions = new Transform[0];

		protected bool dirty;

		protected abstract RoomWithWorkstationsClient Room { get; }
		protected abstract WorkstationClient[] Workstations { get; }

		public override void Init(GameObject go)
		{
			if (Room != null)
			{
				Room.OnSelectedWorkstationChanged += SetDirty;
			}
			AutoSelect();
		}

		/// <summary>
		/// Tries the passes below in order and stops at the first hit, setting the page that holds
		/// the chosen workstation.
		/// </summary>
		private void AutoSelect()
		{
			page = 0;

			WorkstationClient[] workstations = Workstations;
			if (workstations == null || workstations.Length == 0)
			{
				return;
			}

			for (int i = 0; i < workstations.Length; i++)
			{
				// Pass one: the first idle workstation with a non-negative uiPriority.
				if (workstations[i].currentlyResearching == null && workstations[i].uiPriority >= 0)
				{
					Room.SetSelectedWorkstation(workstations[i]);
					// With 3 slots, index 4 falls on page 4 / 3 = 1.
					page = i / workstationPositions.Length;
					return;
				}
			}

			// Pass two: the first workstation IsAutoSelectable accepts.
			for (int i = 0; i < workstations.Length; i++)
			{
				if (IsAutoSelectable(workstations[i])) 
				{
					Room.SetSelectedWorkstation(workstations[i]);
					page = i / workstationPositions.Length;
					return;
				}
			}

			// Pass three: among busy workstations with a non-negative uiPriority, the one whose
			// research has the smallest Current.
			float lowestTime = float.MaxValue;
			int lowestTimeIndex = -1;
			for (int i = 0; i < workstations.Length; ++i)
			{
				if (workstations[i].currentlyResearching == null)
				{
					continue;
				}
				float timer = workstations[i].currentlyResearching.Current;
				if (workstations[i].uiPriority >= 0 && workstations[i].currentlyResearching != null && timer < lowestTime)
				{
					lowestTime = timer;
					lowestTimeIndex = i;
				}
			}

			if (lowestTimeIndex != -1)
			{
				Room.SetSelectedWorkstation(workstations[lowestTimeIndex]);
				page = lowestTimeIndex / workstationPositions.Length;
				return;
			}

			// Could not find a single workstation that is producing. Selecting first of those that are available.
			bool atLeastOneUnlocked = false;

			for (int i = 0; i < workstations.Length; i++) {
				if (workstations[i].uiPriority < 0) {
					atLeastOneUnlocked = true;
					break;
				}
			} 

			if (atLeastOneUnlocked) {
				for (int i = 0; i < workstations.Length; i++) {
					if (workstations[i].uiPriority >= 0) {
						Room.SetSelectedWorkstation(workstations[i]);
						page = i / workstationPositions.Length;
						return;
					}
				}
			}

			// If everything is locked. Select first anyway.
			Room.SetSelectedWorkstation(workstations[0]);
			// Page 0 holds index 0, matching the fallback choice above.
			page = 0;
		}

		/// <summary>
		/// True for a non-negative uiPriority when the workstation is idle or its research template
		/// is in the owner's freeArmoryResearch; false if stats or template are missing.
		/// </summary>
		private static bool IsAutoSelectable(WorkstationClient w)
		{
			if (w.uiPriority < 0)
			{
				return false;
			}

			if (w.currentlyResearching == null)
			{
				return true;
			}

			PlayerStatsClient playerStats = ManagerBehaviour<PlayerStatsClient>.GetInstance(OwnerClient.Get(w));
			if (playerStats == null)
			{
				return false;
			}

			Template template = EntityReference.GetTemplate(w.currentlyResearching);
			if (template == null)
			{
				return false;
			}

			if (playerStats.freeArmoryResearch.Contains(template.NonSceneTemplate))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only the selection hook is removed here; per-workstation handlers are dropped by the
		/// subclass through OnWorkstationsChanged.
		/// </summary>
		public override void Close()
		{
			if (Room != null)
			{
				Room.OnSelectedWorkstationChanged -= SetDirty;
			}
		}

		/// <summary>
		/// Adds or removes the same three handlers, so overrides must keep registration and removal
		/// symmetric.
		/// </summary>
		protected virtual void RegisterOnWorkstation(WorkstationClient workstation, bool register)
		{
			if (register)
			{
				workstation.OnWorkingUnitsChanged += SetDirty;
				workstation.OnWorkingUnitsMotivationChanged += SetDirty;
				workstation.OnCurrentlyResearchingChanged += SetDirty;
			}
			else
			{
				workstation.OnWorkingUnitsChanged -= SetDirty;
				workstation.OnWorkingUnitsMotivationChanged -= SetDirty;
				workstation.OnCurrentlyResearchingChanged -= SetDirty;
			}
		}

		/// <summary>
		/// Either array may be null, which lets Init register everything and Close unregister
		/// everything; null entries are skipped.
		/// </summary>
		protected void OnWorkstationsChanged(WorkstationClient[] oldWorkstations, WorkstationClient[] newWorkstations)
		{
			if (oldWorkstations != null)
			{
				for (int i = 0; i < oldWorkstations.Length; i++)
				{
					if (oldWorkstations[i] != null)
					{
						RegisterOnWorkstation(oldWorkstations[i], false);
					}
				}
			}
			if (newWorkstations != null)
			{
				for (int i = 0; i < newWorkstations.Length; i++)
				{
					if (newWorkstations[i] != null)
					{
						RegisterOnWorkstation(newWorkstations[i], true);
					}
				}
			}

			SetDirty();
		}

		protected void SetDirty()
		{
			dirty = true;
		}

		protected virtual void SetWorkstationSlots(WorkstationDetails workstationUI, WorkstationClient workstation)
		{
			// With 4 slots and 2 working units, slots 0 and 1 are filled and slots 2 and 3 are
			// hidden by the loop below.
			int count = Mathf.Min(workstationUI.workstationSlots.Count, workstation.WorkingUnits.Length);
			for (int i = 0; i < count; i++)
			{
				GameObject workingUnit = workstation.WorkingUnits[i];
				if (workingUnit != null)
				{
					UnitClient unit = workingUnit.GetComponent<UnitClient>();
					if (unit != null)
					{
						workstationUI.workstationSlots[i].slotIcon.sprite = unit.iconSmall;
					}

					IEnumerable<BuffClient> b = BuffManagerClient.GetBuffsOfType(workingUnit, BuffType.Motivated);
					// The motivated marker shows when the unit has any Motivated buff.
					workstationUI.workstationSlots[i].motivated.gameObject.SetActive(b.Any());
				}
				else
				{
					workstationUI.workstationSlots[i].gameObject.SetActive(false);
				}
			}

			for (int i = count; i < workstationUI.workstationSlots.Count; i++)
			{
				workstationUI.workstationSlots[i].gameObject.SetActive(false);
			}
		}

		protected virtual bool IsProducing(WorkstationClient workstation)
		{
			return workstation.currentlyResearching != null;
		}

		protected virtual Sprite GetOutcomeSprite(WorkstationClient workstation)
		{
			// Called only after IsProducing succeeds, so the base version assumes research is set.
			return workstation.currentlyResearching.Icon(null);
		}

		protected virtual void UpdateOutcomeProgress(UpdateableImage image, WorkstationClient workstation)
		{
			if (workstation.currentlyResearching != null)
			{
				image.fillAmount = workstation.currentlyResearching.GetProgress();
			}
		}

		protected virtual GameObject JumpToTarget(WorkstationClient workstation)
		{
			return workstation.gameObject;
		}

		protected void UpdateWorkstations()
		{
			for (int i = 0; i < workstationPositions.Length; i++)
			{
				// Every redraw throws away the previous cards and their callbacks before building
				// new ones.
				workstationPositions[i].DestroyChildren();
			}

			WorkstationClient[] workstations = Workstations;

			List<WorkstationDetails> workstationDetails = new List<WorkstationDetails>();

			if (workstations != null && workstationPositions.Length > 0)
			{
				// With 7 workstations and 3 slots, maxPages is 6 / 3 = 2, and page is clamped in
				// case the list shrank.
				maxPages = Mathf.Max(0, (workstations.Length - 1) / workstationPositions.Length);
				page = Mathf.Min(page, maxPages);

				// Cards on this page: on page 2 that is min(3, 7 - 6) = 1.
				int count = Mathf.Min(workstationPositions.Length, workstations.Length - (page * workstationPositions.Length));

				for (int i = 0; i < count; i++)
				{
					int workstationIndex = (page * workstationPositions.Length) + i;
					if (workstations[workstationIndex] == null)
					{
						continue;
					}

					WorkstationDetails workstation = Instantiate(workstations[workstationIndex].WorkstationDetails.gameObject).GetComponent<WorkstationDetails>();

					workstation.transform.SetParent(workstationPositions[i], false);
					workstation.transform.localPosition = Vector3.zero;
					workstation.workstation = workstations[workstationIndex];

					// The closure captures this card, so a click selects the workstation shown on
					// it.
					workstation.GetComponent<Button>()
						.onClick
						.AddListener(
							() =>
							{
								Room.SetSelectedWorkstation(workstation.workstation);
							}
						);

					workstation.GetOrAddComponent<JumpToObjectButton>().Target = JumpToTarget(workstations[workstationIndex]);

					if (workstation.workstationIcon != null && workstations[workstationIndex].workstationIcon != null)
					{
						workstation.workstationIcon.sprite = workstations[workstationIndex].workstationIcon;
					}

					SetWorkstationSlots(workstation, workstations[workstationIndex]);

					if (IsProducing(workstations[workstationIndex]))
					{
						workstation.outcome.sprite = GetOutcomeSprite(workstations[workstationIndex]);
						// Without a sprite both the outcome and its base are hidden, and no
						// progress callback is wired.
						if (workstation.outcome.sprite == null)
						{
							workstation.outcome.enabled = false;
							workstation.outcomeBase.enabled = false;
						}
						else
						{
							workstation.outcomeBase.sprite = workstation.outcome.sprite;
							UpdateOutcomeProgress(workstation.outcome, workstations[workstationIndex]);
							// The background copies the outcome fill now, and the OnUpdate
							// callbacks keep both fills current every frame.
							workstation.outcomeBackground.fillAmount = workstation.outcome.fillAmount;
							workstation.outcome.OnUpdate += (s) => UpdateOutcomeProgress(s, workstations[workstationIndex]);
							workstation.outcomeBackground.OnUpdate += (s) => s.fillAmount = workstation.outcome.fillAmount;
						}
					}
					else
					{
						// When not producing, the fill shows the fraction of producedCurrency:
						// 2.75 shows 0.75.
						workstation.outcome.fillAmount = Mathf.Repeat(workstations[workstationIndex].producedCurrency, 1f);
						workstation.outcomeBackground.fillAmount = workstation.outcome.fillAmount;
						workstation.outcome.OnUpdate += (s) => s.fillAmount = Mathf.Repeat(workstations[workstationIndex].producedCurrency, 1f);
						workstation.outcomeBackground.OnUpdate += (s) => s.fillAmount = workstation.outcome.fillAmount;
					}

					workstation.gameObject.SetActive(true);
					workstationDetails.Add(workstation);
				}

				leftArrow.gameObject.SetActive(page > 0);
				rightArrow.gameObject.SetActive(page < maxPages);
				_pagesText.gameObject.SetActive(maxPages > 0);
				// Page 1 of 3 shows "1 / 3"; the text is hidden when there is only one page.
				_pagesText.s_text((page + 1) + " / " + (maxPages + 1));

				// AutoSelect only sets the selection and page, and the cards already built stay as
				// they are.
				if (Room.SelectedWorkstation == null && workstations.Length > 0)
				{
					AutoSelect();
				}
				else
				{
					// This is null when the selected workstation is on another page, and every
					// highlight is then cleared.
					WorkstationDetails selected = workstationDetails.FirstOrDefault(w => w.workstation == Room.SelectedWorkstation);
					SelectWorkstation(selected);
				}
			}
		}

		public void NextPage()
		{
			// Clamped at both ends, so pressing at the last or first page leaves page unchanged
			// but still redraws.
			page = Mathf.Min(page + 1, maxPages);
			SetDirty();
		}

		public void PreviousPage()
		{
			page = Mathf.Max(0, page - 1);
			SetDirty();
		}

		public void SelectWorkstation(WorkstationDetails workstationDetails)
		{
			// The pooled list is returned in finally even if a Select call throws.
			List<WorkstationDetails> details = ListPool<WorkstationDetails>.Get();
			try
			{
				GetComponentsInChildren<WorkstationDetails>(details);
				for (int i = 0; i < details.Count; i++)
				{
					// The target is skipped so it is not switched off just before being switched
					// on.
					if (workstationDetails == details[i])
					{
						continue;
					}
					details[i].Select(false);
				}
			}
			finally
			{
				ListPool<WorkstationDetails>.Free(ref details);
			}

			if (workstationDetails != null)
			{
				workstationDetails.Select(true);
			}
		}
	}
}
