/*
 * Executes the skill whenever its master is interacted with, unless the skill is already running.
 * It can react only to the first interaction, take over the interactor's owner, and target either
 * the master or the interactor.
 */
using Enumerable = System.Linq.Enumerable;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class TriggerSkillOnInteracted : SkillComponent
    {
		[Persist]
		bool setOwnerToTriggeringUnit;

        [Persist]
		bool useSelfAsTarget;

        [Persist]
		bool triggerOnlyOnce;
		
		public override void OnMasterInitialized()
		{
            LoggingBase<IComponent>.Assert(this, Skill.Master.Has<Interactable>(),
                "The master {0} of this skill needs to have a component Interactable", Skill.Master);
			Skill.Master.Interactable.InteractedWith.Register1(OnInteracted);
		}
		
		void OnInteracted(Interactor interactor)
		{
            if (Skill.Running) return;

            Log("TriggerSkillOnInteracted: {0}", Skill);

			if (triggerOnlyOnce)
			{
				Skill.Master.Interactable.InteractedWith.Unregister(OnInteracted);
			}

			if (setOwnerToTriggeringUnit)
			{
				Skill.Master.Owner = interactor.Entity.Owner;
			}

			// useSelfAsTarget targets the master; otherwise the interactor's entity is the target,
			// or null if there is no interactor.
			Skill.Execute(useSelfAsTarget ? Skill.Master :  interactor != null ? interactor.Entity : null, Pos.Zero);
		}
	}
}
