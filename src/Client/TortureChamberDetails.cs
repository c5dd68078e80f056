/*
 * Shows an arena's efficiency and how many relax slots are filled, each as text plus a fill bar.
 * Init subscribes to the arena and, through OnWorkstationsChanged, to every non-null workstation.
 * Each of those events only sets the dirty flag, and the next EvilUpdate call redraws once. Close
 * must undo those subscriptions before the object is destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class TortureChamberDetails : DetailsContainer, IEvilUpdate
	{
		[SerializeField]
		private UnityEngine.Object efficiencyValue;
		[SerializeField]
		private Image efficiencyBar;
		[SerializeField]
		private UnityEngine.Object relaxValue;
		[SerializeField]
		private Image relaxBar;
		
		private ArenaClient arena;
		/// <summary>
		/// Set by any subscribed event and cleared when EvilUpdate redraws, so several events
		/// between two calls cost a single redraw.
		/// </summary>
		private bool dirty;
		
		void IEvilUpdate.EvilUpdate ()
		{
			if (dirty) {
				dirty = false;
				UpdateUI ();
			}
		}
		
		UpgradeToTMPro _efficiencyValue
		{
			get { return new UpgradeToTMPro (efficiencyValue); }
		}
		
		UpgradeToTMPro _relaxValue
		{
			get { return new UpgradeToTMPro (relaxValue); }
		}
		
		public override void Init (GameObject go)
		{
			arena = go.GetComponent<ArenaClient> ();
			if (arena != null) {
				arena.OnEfficiencyFactorChanged += SetDirty;
				arena.OnWorkstationsChanged += OnWorkstationsChanged;
				// Passing null as the old list subscribes to the current workstations without
				// detaching anything first.
				OnWorkstationsChanged (null, arena.Workstations);
				UpdateUI ();
			}
		}
		
		private void OnWorkstationsChanged (WorkstationClient[] oldWorkstations, WorkstationClient[] newWorkstations)
		{
			if (oldWorkstations != null) {
				for (int i = 0; i < oldWorkstations.Length; i++) {
					if (oldWorkstations[i] != null) {
						oldWorkstations[i].OnWorkingUnitsChanged -= SetDirty;
						oldWorkstations[i].OnWorkingUnitsMotivationChanged -= SetDirty;
						oldWorkstations[i].OnCurrentlyResearchingChanged -= SetDirty;
					}
				}
			}
			if (newWorkstations != null) {
				for (int i = 0; i < newWorkstations.Length; i++) {
					if (newWorkstations[i] != null) {
						newWorkstations[i].OnWorkingUnitsChanged += SetDirty;
						newWorkstations[i].OnWorkingUnitsMotivationChanged += SetDirty;
						newWorkstations[i].OnCurrentlyResearchingChanged += SetDirty;
					}
				}
			}
			// A swapped workstation list changes the relax totals, so a redraw is queued.
			SetDirty ();
		}
		
		private void SetDirty ()
		{
			dirty = true;
		}
		
		private void UpdateUI ()
		{
			if (arena != null) {
				_efficiencyValue.s_text(LocaManager.FormatPercentFactor(arena.DisplayedEfficiencyFactor));
				efficiencyBar.fillAmount = arena.DisplayedEfficiencyFactor;
				
				int workingCount = 0;
				int maxWorkingCount = 0;
				for (int i = 0; i < arena.Workstations.Length; i++) {
					WorkstationClient ws = arena.Workstations[i];
					// Only workstations carrying a RelaxGimmickClient count: two such stations
					// with 1 and 2 filled slots out of 3 each give "3 / 6" and a half-filled bar.
					RelaxGimmickClient relaxGimmick = ws.GetComponent<RelaxGimmickClient>();
					if (relaxGimmick != null) {
						for (int j = 0; j < ws.WorkingUnits.Length; j++) {
							if (ws.WorkingUnits[j] != null) {
								workingCount++;
							}
						}
						maxWorkingCount += ws.maxWorkingUnits;
					}
				}
				
				_relaxValue.s_text(workingCount+" / "+maxWorkingCount);
				// With no relax stations the maximum is 0, so the bar is set empty instead of
				// dividing by zero.
				relaxBar.fillAmount = maxWorkingCount > 0 ? workingCount / ((float)maxWorkingCount) : 0f;
			}
		}
		
		public override void Close ()
		{
			if (arena != null) {
				arena.OnEfficiencyFactorChanged -= SetDirty;
				arena.OnWorkstationsChanged -= OnWorkstationsChanged;
				// Null as the new list detaches from every current workstation.
				OnWorkstationsChanged (arena.Workstations, null);
			}
			UnityEngine.Object.Destroy (gameObject);
		}
	}
}
