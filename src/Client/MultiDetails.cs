/*
 * Shows one row per selected unit for a multi-selection. Init takes the objects listed by a
 * MultiDetailsProvider, keeps their UnitClient components in units, and hooks SetDirty to their
 * stat, name, region and owner events and to RTS sub-selection changes. Those handlers only raise
 * the dirty flag, and EvilUpdate turns it into at most one UpdateUI per update, which rewrites
 * each row's texts, bars, highlight and tint. Rows are matched to units by index. Close removes
 * the same subscriptions and destroys the panel, and a hotkey cycles the highlighted unit through
 * either the hand's carried stack or the RTS sub-selection.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Seltalia;
using Seltalia.Shared;
using static Seltalia.Shared.Loca;
using Seltalia.Internal.Client;
using System.Linq;

namespace Seltalia.Client
{
    public class MultiDetails : DetailsContainer, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        /// <summary>
        /// Row widgets from the prefab; their count caps how many units Init takes, and rows left
        /// without a unit are hidden by UpdateUI.
        /// </summary>
        public MultiDetailsItem[] items = new MultiDetailsItem[0];

        /// <summary>
        /// Index i here feeds row items[i]; only scanned objects that had a UnitClient are added.
        /// </summary>
        private List<UnitClient> units = new List<UnitClient>();

        /// <summary>
        /// Set by the event handlers and cleared in EvilUpdate, so a burst of changes within one
        /// update costs a single UpdateUI.
        /// </summary>
        private bool dirty;

        #region IEvilUpdate

        void IEvilUpdate.EvilUpdate()
        {
            if(dirty)
            {
                // Cleared before UpdateUI, so a change raised during the refresh marks the panel
                // for the next update instead of being lost.
                dirty = false;
                UpdateUI();
            }
        }

        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }

        #endregion

        #region DetailsContainer

        public override void Init(GameObject go)
        {
            // Without a provider on the object, Init returns before any row is filled or any event
            // is hooked.
            MultiDetailsProvider p = go.GetComponent<MultiDetailsProvider>();

            if(p == null)
            {
                return;
            }

            // Example: 30 selected objects with a 24-row prefab give count 24, so only the first
            // 24 are scanned.
            int count = Mathf.Min(items.Length, p.Items.Length);

            UnitClient last = null;

            for(int i = 0; i < count; i++)
            {
                UnitClient unit = p.Items[i].GetComponent<UnitClient>();

                if(unit != null)
                {
                    units.Add(unit);
                    unit.HealthChanged += SetDirty;
                    unit.MaxHealthChanged += SetDirty;
                    unit.EnergyChanged += SetDirty;
                    unit.MaxEnergyChanged += SetDirty;
                    unit.MaxSpeedChanged += SetDirty;
                    unit.OnNameSuffixChanged += SetDirty;

                    EntityReference reference = unit.GetComponent<EntityReference>();

                    if(reference != null)
                    {
                        reference.RegionChanged += SetDirty;
                        reference.OwnerChanged += SetDirty;
                    }
                }

                // last tracks the final scanned entry even when it has no UnitClient; in that case
                // it is null and nothing is moved to the top of the carry stack.
                last = unit;
            }

            // Subscribed once here and removed in Close, which does so only while RTSControl still
            // exists.
            RTSControl.Instance.OnSubSelectionChanged += SetDirty;

            if(last != null)
            {
                if(EvilHand.MyHand != null)
                {
                    // Brings the last listed unit to the top of the hand's carried stack, which
                    // IsSubSelected treats as the highlighted row when that unit is carried.
                    EvilHand.MyHand.MoveCarriedToTop(last.gameObject);
                }
            }

            // First fill of the rows, without waiting for any event.
            UpdateUI();
        }

        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // Paired with the removal in OnEvilDisable, so a disabled panel does not react to the
            // hotkey.
            GlobalHotkeyItem.OnMultiSelectNextUnit += OnMultiSelectNextUnit;
        }

        protected override void OnEvilDisable()
        {
            GlobalHotkeyItem.OnMultiSelectNextUnit -= OnMultiSelectNextUnit;
            base.OnEvilDisable();
        }

        private void OnMultiSelectNextUnit()
        {
            SoundManager.PlaySound(null, "ui_tab", false);
            // In the dungeon-mine camera view the hotkey cycles through the hand's carried
            // objects; in any other view it advances the RTS sub-selection.
            if(GodsCamera.instance != null && GodsCamera.instance.CameraStatusCached == GodsCamera.CameraStatus.DungeonMine)
            {
                if(EvilHand.MyHand != null && EvilHand.MyHand.IsCarryingSomething())
                {
                    var carriedObjects = EvilHand.MyHand.CarriedObjects;
                    if(carriedObjects.Count > 1)
                    {
                        for(int i = 0; i < carriedObjects.Count; i++)
                        {
                            if(carriedObjects[i] != null && carriedObjects[i].gameObject == EvilHand.MyHand.visualizedCarry)
                            {
                                // Steps to the next carried object and wraps: with 3 carried and
                                // the visualized one at index 2, i becomes 3, then 0, so the first
                                // object moves to the top.
                                i++;
                                if(i == carriedObjects.Count)
                                {
                                    i = 0;
                                }
                                EvilHand.MyHand.MoveCarriedToTop(carriedObjects[i].gameObject);
                                // No handler here listens to the hand, so the panel is marked
                                // dirty directly after the carry change.
                                dirty = true;
                                break;
                            }
                        }
                    }
                }
            }
            else if(RTSControl.HasInstance)
            {
                RTSControl.Instance.AdvanceSubSelection();
            }
        }

        /// <summary>
        /// The SetDirty overloads differ only in signature, one per event delegate type, and each
        /// just marks the panel dirty.
        /// </summary>
        private void SetDirty(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner)
        {
            dirty = true;
        }

        private void SetDirty()
        {
            dirty = true;
        }

        private void SetDirty(UnitClient unit)
        {
            dirty = true;
        }

        private void SetDirty(EntityReference entity, EvilTerrain terrain)
        {
            dirty = true;
        }

        private void UpdateUI()
        {
            for(int i = 0; i < units.Count; i++)
            {
                if(units[i] != null)
                {
                    // Rows match units by position; a unit destroyed since Init hides its row in
                    // the else branch.
                    items[i]._unitName.s_text(units[i].Name);
                    items[i].portrait.sprite = units[i].icon;

                    // Carried units are drawn at full brightness below even when DetailsPanel
                    // would not show their details.
                    bool isCarried = EvilHand.MyHand != null && EvilHand.MyHand.IsCarried(units[i].GetComponent<EvilHandPickupClient>());

                    JumpToObjectButton jump = items[i].GetOrAddComponent<JumpToObjectButton>();
                    jump.Target = units[i].gameObject;
                    jump.subSelectionDetails = this;

                    // Highlight comes from IsSubSelected, which checks the carry stack for carried
                    // units and RTSControl otherwise.
                    items[i].subSelection.enabled = IsSubSelected(i);

                    // The label rounds each value: NiceHealth 29.6 with MaxHealth 120 shows
                    // 30/120, while the bar fill uses the exact ratio, about 0.25.
                    items[i]._healthValue.s_text(Mathf.RoundToInt(units[i].NiceHealth) + "/" + Mathf.RoundToInt(units[i].MaxHealth));
                    items[i].healthBar.fillAmount = units[i].NiceHealth / units[i].MaxHealth;
                    // Units with zero max energy hide the energy row, which also keeps the fill
                    // below from dividing by zero.
                    if(units[i].MaxEnergy == 0.0f)
                    {
                        items[i].energyObject.SetActive(false);
                    }
                    else
                    {
                        items[i]._energyValue.s_text(Mathf.RoundToInt(units[i].Energy) + "/" + Mathf.RoundToInt(units[i].MaxEnergy));
                        items[i].energyBar.fillAmount = units[i].Energy / units[i].MaxEnergy;
                    }

                    // Units that are neither carried nor showable by DetailsPanel get every child
                    // graphic tinted to 40 percent grey.
                    Color fade = isCarried || DetailsPanel.CanShowDetails(units[i].gameObject) ? Color.white : new Color(0.4f, 0.4f, 0.4f, 1f);
                    // The pooled list is returned in finally, so it goes back to the pool even if
                    // the child lookup throws.
                    var graphics = ListPool<UnityEngine.UI.Graphic>.Get();
                    try
                    {
                        items[i].GetComponentsInChildren<UnityEngine.UI.Graphic>(graphics);
                        for (int g = 0; g < graphics.Count; g++)
                        {
                            graphics[g].color = fade;
                        }
                    }
                    finally
                    {
                        ListPool<UnityEngine.UI.Graphic>.Free(ref graphics);
                    }

                    StringMouseOverProvider mouseOver = items[i].GetComponent<StringMouseOverProvider>();

                    if(mouseOver != null)
                    {
                        mouseOver.title = units[i].FullName;
                        mouseOver.description = LocaManager.Get(units[i].Description);
                    }
                }
                else
                {
                    items[i].gameObject.SetActive(false);
                }
            }
            // Rows past the unit count are hidden; with 4 units in a 6-row prefab, rows 4 and 5
            // are switched off.
            for(int i = units.Count; i < items.Length; i++)
            {
                items[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true when it changed the RTS sub-selection, false when the object was carried
        /// and was instead moved to the top of the hand's stack.
        /// </summary>
        public bool SubSelect(GameObject go)
        {
            if(EvilHand.MyHand == null || !EvilHand.MyHand.IsCarried(go.GetComponent<EvilHandPickupClient>()))
            {
                RTSControl.Instance.SetSubSelection(go);
                return true;
            }
            else
            {
                EvilHand.MyHand.MoveCarriedToTop(go);
                dirty = true;
                return false;
            }
        }

        private bool IsSubSelected(int i)
        {
            if(EvilHand.MyHand != null && EvilHand.MyHand.IsCarried(units[i].GetComponent<EvilHandPickupClient>()))
            {
                // A carried unit counts as selected only while it is the one the hand visualizes.
                return EvilHand.MyHand.visualizedCarry == units[i].gameObject;
            }
            else
            {
                return RTSControl.Instance.IsSubSelected(units[i]);
            }
        }

        public override void Close()
        {
            // Removes the handlers Init added; units destroyed since then compare equal to null in
            // Unity and are skipped.
            for(int i = 0; i < units.Count; i++)
            {
                if(units[i] != null)
                {
                    units[i].HealthChanged -= SetDirty;
                    units[i].MaxHealthChanged -= SetDirty;
                    units[i].EnergyChanged -= SetDirty;
                    units[i].MaxEnergyChanged -= SetDirty;
                    units[i].MaxSpeedChanged -= SetDirty;
                    units[i].OnNameSuffixChanged -= SetDirty;

                    EntityReference reference = units[i].GetComponent<EntityReference>();

                    if(reference != null)
                    {
                        reference.RegionChanged -= SetDirty;
                        reference.OwnerChanged -= SetDirty;
                    }
                }
            }

            if(RTSControl.HasInstance)
            {
                RTSControl.Instance.OnSubSelectionChanged -= SetDirty;
            }

            units.Clear();
            Destroy(gameObject);
        }

        #endregion
    }
}
