/*
 * Ring menu item for one training option. It holds a synched instructor index and training
 * template, which MonsterTrainingGenericTierItemClient reads to match items. It refreshes when the
 * selected workstation's training changes and is active while the trainee's current training uses
 * its template.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class MonsterTrainingItemClient : RingMenuItemClient
	{
		/// <summary>
		/// The generic tier item compares this to its trainingIndex to pick this item from the
		/// trainee's ring menu.
		/// </summary>
		[SynchFrom] int instructorIndex;
		[SynchFrom] Template trainingTemplate;

		public int InstructorIndex
			{ get { return instructorIndex; } }
		public Template TrainingTemplate
			{ get { return trainingTemplate; } }

		public override void RegisterStateChanged(RingMenuProviderClient provider)
		{
			base.RegisterStateChanged(provider);
			var wssc = provider ? provider.GetComponent<RoomWithWorkstationsClient>() : null;
			if(wssc!=null) {
				var upgc = wssc.SelectedWorkstation ? wssc.SelectedWorkstation.GetComponent<UpgradeRingGimmickClient>() : null;
				if(upgc!=null) upgc.OnTrainingChanged += RaiseStateChanged;
			}
		}

		public override void UnregisterStateChanged(RingMenuProviderClient provider)
		{
			var wssc = currentProvider ? currentProvider.GetComponent<RoomWithWorkstationsClient>() : null;
			if(wssc!=null) {
				var upgc = wssc.SelectedWorkstation ? wssc.SelectedWorkstation.GetComponent<UpgradeRingGimmickClient>() : null;
				if(upgc!=null) upgc.OnTrainingChanged -= RaiseStateChanged;
			}
			base.UnregisterStateChanged(provider);
		}

		public override bool IsActive(RingMenuProviderClient provider)
		{
			var trainer = MonsterTrainingGenericTierItemClient.FindTrainingUnit(provider);
			// False when no trainee is found or no training is under way.
			return trainer!=null && trainer.CurrentTraining!=null && trainer.CurrentTraining.Template==TrainingTemplate;
		}
	}
}
