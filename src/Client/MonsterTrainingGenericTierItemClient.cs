/*
 * Ring menu item for a training tier on an upgrade workstation. From the provider it walks to
 * RoomWithWorkstationsClient, then its selected workstation, that workstation's
 * UpgradeRingGimmickClient, and the trainee's MonsterTrainingClient. It then searches the
 * trainee's ring menu for the MonsterTrainingItemClient whose instructor index matches its own.
 * Items with a non-negative trainingIndex are always hidden, and index -1 reads as active when
 * nothing is being trained.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class MonsterTrainingGenericTierItemClient : RingMenuItemClient
	{
		[SynchFrom] int trainingIndex;

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);
			var wssc = provider ? provider.GetComponent<RoomWithWorkstationsClient>() : null;
			if(wssc!=null) {
				var upgc = wssc.SelectedWorkstation ? wssc.SelectedWorkstation.GetComponent<UpgradeRingGimmickClient>() : null;
				// Subscribes to the workstation selected at registration time, so state refreshes
				// when its training changes.
				if(upgc!=null) upgc.OnTrainingChanged += RaiseStateChanged;
			}
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			// Looks the workstation up through currentProvider rather than the provider argument,
			// and detaches from whichever workstation is selected at this point.
			var wssc = currentProvider ? currentProvider.GetComponent<RoomWithWorkstationsClient>() : null;
			if(wssc!=null) {
				var upgc = wssc.SelectedWorkstation ? wssc.SelectedWorkstation.GetComponent<UpgradeRingGimmickClient>() : null;
				if(upgc!=null) upgc.OnTrainingChanged -= RaiseStateChanged;
			}
			base.UnregisterStateChanged(provider);
		}

		public static MonsterTrainingClient FindTrainingUnit(RingMenuProviderClient provider)
		{
			var wssc = provider ? provider.GetComponent<RoomWithWorkstationsClient>() : null;
			if(wssc==null) return null;
			var wsc = wssc.SelectedWorkstation;
			if(wsc==null) return null;
			var upgc = wsc.GetComponent<UpgradeRingGimmickClient>();
			// Any missing link in the chain, including having no trainee, yields null.
			if(upgc==null || !upgc.Trainee) return null;
			return upgc.Trainee.GetComponent<MonsterTrainingClient>();
		}

		public MonsterTrainingItemClient FindTrainingItem(RingMenuProviderClient provider)
		{
			var trainer = FindTrainingUnit(provider);
			if(trainer==null) return null;
			var tol = trainer.GetRingMenu();
			if(tol==null) return null;
			for(int i=0; i<tol.Length; ++i) {
				var training = tol[i] as MonsterTrainingItemClient;
				if(training==null) continue;
				// The first item whose InstructorIndex equals trainingIndex wins; non-training
				// entries are skipped.
				if(trainingIndex==training.InstructorIndex) return training;
			}
			return null;
		}

		public override bool IsHidden(RingMenuProviderClient provider)
		{
			return trainingIndex>=0 || FindTrainingUnit(provider)==null || base.IsHidden(provider);
		}

		public override bool IsActive(RingMenuProviderClient provider)
		{
			var trainer = FindTrainingUnit(provider);
			if(trainer!=null) {
				if(trainer.CurrentTraining!=null) {
					var training = FindTrainingItem(provider);
					// When training is running, this tier is active only if the matching item's
					// template is the one being trained.
					if(training!=null && trainer.CurrentTraining.Template==training.TrainingTemplate) return true;
				}
				else return trainingIndex==-1;
			}
			return false;
		}
	}
}
