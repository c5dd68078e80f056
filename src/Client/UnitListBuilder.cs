using UnityEngine;
using Seltalia.Shared;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
#if UNITY_EDITOR
using UnityEditor.Events;
#endif

namespace Seltalia.Client
{
	public class UnitListBuilder : EvilBehaviour
	{
		public Animator panel;
		public UnitListRow rowPrefab;
		public string unitType;
		public RectTransform container;
		public RectTransform listToResize;
		public float paddingHeight = 103;
		public float maxItemsBeforeScroll = 10;

		private int openId;
		private List<UnitClient> units = new List<UnitClient>();
		private List<UnitListRow> rows = new List<UnitListRow>();

		protected override void EvilAwake()
		{
			base.EvilAwake();
			// The parameter hash is computed once and reused for every animator call.
			openId = Animator.StringToHash("open");
		}

		public void CloseList()
		{
			panel.SetBool(openId, false);
			Unregister();
		}

		public void ToggleList()
		{
			if (!panel.GetBool(openId))
			{
				panel.SetBool(openId, true);
				// Handlers are attached only on the closed-to-open transition, so repeated toggles
				// never subscribe twice.
				UnitClient.OnCreated += RebuildIfMatching;
				UnitClient.OnDestroyed += RebuildIfMatching;
				UnitClient.OnOwnerChanged += RebuildIfMatching;
				// A UI fade-out closes the list and detaches all handlers.
				UIFade.OnFadeOut += CloseList;
				Rebuild();
			}
			else
			{
				CloseList();
			}
		}

		private void Unregister()
		{
			UnitClient.OnCreated -= RebuildIfMatching;
			UnitClient.OnDestroyed -= RebuildIfMatching;
			UnitClient.OnOwnerChanged -= RebuildIfMatching;
			UIFade.OnFadeOut -= CloseList;
		}

		private void RebuildIfMatching(UnitClient uc)
		{
			var ut = uc.GetComponent<UnitTypeClient>();
			// Only units of this list's type trigger a rebuild.
			if (ut != null && ut.Types.Contains(unitType)) 
			{
				Rebuild();
			}
		}

		protected override void EvilDestroy()
		{
			Unregister();
			base.EvilDestroy();
		}

		public void Rebuild()
		{
			for (int i = 0; i < rows.Count; i++)
			{
				if (rows[i] != null)
					DestroyImmediate(rows[i].gameObject);
			}
			rows.Clear();

			units.Clear();

			foreach (var utc in UnitTypeClient.GetEnabled(unitType, OwnerClient.Myself))
			{
				var uc = utc.GetComponent<UnitClient>();
				if (uc != null)
				{
					units.Add(uc);
				}
			}

			if (listToResize != null) 
			{
				// Height is the padding plus one row height per unit, capped at
				// maxItemsBeforeScroll rows. For example, 3 units with 40-high rows give 103 + 120
				// = 223.
				float tableHeight = Mathf.Min(maxItemsBeforeScroll, units.Count) * rowPrefab.GetComponent<RectTransform>().sizeDelta.y;
				listToResize.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, paddingHeight + tableHeight);
			}

			// An empty list closes itself, after the size has already been set for zero rows.
			if (units.Count == 0)
            {
				CloseList();
				return;
            }

			units.Sort(SortOrder);
			for (int i = 0; i < units.Count; i++)
			{
				var row = Instantiate(rowPrefab);
				row.gameObject.SetActive(true);
				row.unit = units[i];
				row.transform.SetParent(container, false);
				// After SetParent the new row is the last child. childCount - 2 moves it in front
				// of the child that was last before it, so that trailing child stays at the end.
				row.transform.SetSiblingIndex(container.childCount - 2);
				rows.Add(row);
			}
		}

		int SortOrder(UnitClient x, UnitClient y)
		{
			// A null activity id counts as empty, so such units sort first. The ordinal-culture
			// string comparison groups units with the same activity together.
			string xId = x.ActivityInfo.ActivityDescription.id ?? string.Empty;
			string yId = y.ActivityInfo.ActivityDescription.id ?? string.Empty;
			return xId.CompareTo(yId);
		}

#if UNITY_EDITOR
		[ContextMenu("Create All From This")]
		void CreateAllFromThis()
		{
			List<PlayerStatsCycler> allCyclersOnSamePanel = new List<PlayerStatsCycler>();
			transform.parent.GetComponentsInChildren<PlayerStatsCycler>(allCyclersOnSamePanel);

			var unitTypeNames = new string[allCyclersOnSamePanel.Count];
			
			// Save all unitTypes and delete old lists
			for (int i = 0; i < allCyclersOnSamePanel.Count; i++)
			{
				// Each cycler's first persistent click listener must be a UnitListBuilder; its
				// unitType is kept before the lists are recreated.
				var listener = (UnitListBuilder)allCyclersOnSamePanel[i].onClick.GetPersistentTarget(0);
				unitTypeNames[i] = listener.unitType;

				// This instance is kept as the template for the clones and destroyed at the end.
				if (listener != this)
				{
					DestroyImmediate(listener.gameObject);
				}
			}

			var lists = new UnitListBuilder[allCyclersOnSamePanel.Count];
			for (int i = 0; i < allCyclersOnSamePanel.Count; i++)
			{				
                //clone this and add all the new lists        
                var go = Instantiate(gameObject);
                go.transform.SetParent(transform.parent, false);
                go.transform.SetSiblingIndex(transform.GetSiblingIndex());
                // For example, "AllWorkers" becomes "Workers UnitList".
                go.name = Utils.StripStart(unitTypeNames[i], "All") + " UnitList";
                var l = go.GetComponent<UnitListBuilder>();
				l.unitType = unitTypeNames[i];
				lists[i] = l;
			}

			// Assign cyclers (ugly? yes)
			for (int i = 0; i < allCyclersOnSamePanel.Count; i++)
			{								
				// Delete default onclick function on the cycler
				while (allCyclersOnSamePanel[i].onClick.GetPersistentEventCount() > 0)
				{
					UnityEventTools.RemovePersistentListener(allCyclersOnSamePanel[i].onClick, 0);
				}

				// Add a toggle of its list
				UnityEventTools.AddPersistentListener(allCyclersOnSamePanel[i].onClick, lists[i].ToggleList);

				// Add closings of all other lists
				for (int j = 0; j < allCyclersOnSamePanel.Count; j++)
				{
					if (j != i)
					{
						UnityEventTools.AddPersistentListener(allCyclersOnSamePanel[i].onClick, lists[j].CloseList);
					}
				}
			}

            //delete original
            DestroyImmediate(gameObject);
        }
#endif
	}
}
