/*
 * Client for the sage trap that forwards server state and events to a TrapIndySage_GameController
 * found lazily among its children. Casting events from the receiver on the Skill child become an
 * attack along the heading toward the target. Synchronised alive and deactivated values set the
 * controller's broken flag. New rocks are passed on unless the call comes within 10 frames of this
 * object's creation.
 */
using UnityEngine;
using Seltalia.Shared;
using System;

namespace Seltalia.Client
{
	class TrapIndySageClient : DefaultEventReceiver, ISynchDataUpdate
	{
		[SynchFrom ( 57683 )]
		private bool alive;

		[SynchFrom ( 48145 )]
		private int deactivated;

		private TrapIndySage_GameController sage;

		private void InitSage()
		{
			// Searches only while nothing is cached, so every caller retries until the controller
			// exists.
			if (sage == null)
			{
				sage = GetComponentInChildren<TrapIndySage_GameController>();
			}
		}

		private void OnEffectStageChanged(EffectStageReceiver receiver, SkillEvent ev)
		{
			if (ev != SkillEvent.Casting)
			{
				return;
			}

			InitSage();
			if (sage != null)
			{
				sage.Attack((receiver.TargetPosition.ToPos() - transform.position.ToPos()).ToHeading());
			}
		}

		private int createdFrame;
		#region init
		protected override void EvilAwake()
		{
			base.EvilAwake();
			createdFrame = Time.frameCount;

			var skill = transform.FindChild("Skill");
			if (skill != null)
			{
				EffectStageReceiver receiver = skill.GetOrAddComponent<EffectStageReceiver>();
				receiver.OnEffectStageChanged.AddListener(OnEffectStageChanged);
			}
		}

		#endregion

		#region react
		public void OnAfterPropertySynch()
		{
			InitSage();

			if (sage != null)
			{
				// The trap counts as broken when it is dead or deactivated at all: alive with
				// deactivated at 2 is still broken.
				sage.broken = !alive || deactivated > 0;
			}
		}

		public void OnNewRock(GameObject rock)
		{
			// avoid calling it when object is created instantly!
			if (Math.Abs(createdFrame - Time.frameCount) < 10)
			{
				return;
			}
			InitSage();
			if (sage != null)
			{
				sage.SetUpcomingRockObject(rock);
			}
		}

		override public void OnEffect()
		{
			InitSage();
			if (sage != null)
			{
				sage.OnEffect();
			}
		}

		#endregion
	}
}
