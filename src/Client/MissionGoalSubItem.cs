/*
 * Shows one mission goal as a row under a MissionGoalTopItem: a state icon and a localized title
 * that both fade in. UpdateGoal picks the icon and sound from the goal's state. For completed or
 * failed goals a coroutine waits, fades the row out and asks the top item to remove it, while
 * hidden goals are removed at once. Countdown goals refresh their title every update, and GetLoca
 * supplies the countdown and count values for the title text.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class MissionGoalSubItem : EvilBehaviour, ILocaProviderGeneric, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate, ILocaProvider<Loca.MissionGoal>
	{
		public Image Icon;
		[SerializeField]
		private Object Title;

		private MissionGoal goal;
		private MissionGoalTopItem topGoal;

		/// <summary>
		/// Re-reads the title every update only for countdown goals, so the remaining time keeps
		/// ticking.
		/// </summary>
		void IEvilUpdate.EvilUpdate()
		{
			if(goal != null && goal.type == MissionGoal.GoalType.Countdown)
				_Title.s_text(LocaManager.Get<Loca.MissionGoal>(goal.title, gameObject));
		}

		/// <summary>
		/// Builds a new wrapper around the serialized Title object on each access.
		/// </summary>
		private UpgradeToTMPro _Title
		{
			get
			{
				return new UpgradeToTMPro(Title);
			}
		}

		public string Id { get; private set; }

		/// <summary>
		/// Row height is the larger of the icon height and the title's preferred height, a missing
		/// part counting as zero; the top item uses it for spacing.
		/// </summary>
		public float Height
		{
			get
			{
				return Mathf.Max(Icon == null ? 0f : Icon.rectTransform.sizeDelta.y, Title == null ? 0f : _Title.preferredHeight);
			}
		}

		public void Init(MissionGoal goal, MissionGoalTopItem topGoal, MissionGoalsOverview overview)
		{
			gameObject.SetActive(true);
			this.topGoal = topGoal;
			this.goal = goal;
			Id = goal.title.id;
			name = Id;
			
			// Icon and title start fully transparent so the cross fade in UpdateGoal fades them
			// in.
			Icon.GetComponent<CanvasRenderer>().SetAlpha(0f);

			var title = _Title;
			title.rectTransform.GetComponent<CanvasRenderer>().SetAlpha(0f);
			
			_Title.s_text(LocaManager.Get<Loca.MissionGoal>(goal.title, gameObject));
			
			UpdateGoal(goal, overview);
		}
		
		public void Move(float delta)
		{
			transform.localPosition += new Vector3(0f, delta, 0f);
		}

		public void UpdateGoal(MissionGoal goal, MissionGoalsOverview overview)
		{
			this.goal = goal;
			// Cancels a pending fade out from an earlier Completed or Failed update, so a goal
			// that changes state again is not removed by the old timer.
			StopAllCoroutines();
			
			// title
			var title = _Title;
			title.s_text(LocaManager.Get<Loca.MissionGoal>(goal.title, gameObject));
			
			Icon.CrossFadeAlpha(1f, overview.fadeInTime, false);
			_Title.CrossFadeAlpha(1f, overview.fadeInTime, false);
			
			switch(goal.state)
			{
			case MissionGoal.State.Active:
				Icon.sprite = overview.activeIcon;
				// The sound plays on every update received in this state, not only the first.
				SoundManager.PlaySound(gameObject, "quest_new", false);
				break;
			case MissionGoal.State.Completed:
				Icon.sprite = overview.completedIcon;
				SoundManager.PlaySound(gameObject, "quest_success", false);
				StartCoroutine(CompleteGoal(overview));
				break;
			case MissionGoal.State.Failed:
				Icon.sprite = overview.failedIcon;
				SoundManager.PlaySound(gameObject, "quest_failure", false);
				StartCoroutine(FailGoal(overview));
				break;
			case MissionGoal.State.Hidden:
				topGoal.RemoveSubGoalItem(this, overview);
				break;
			}
		}

		IEnumerator CompleteGoal(MissionGoalsOverview overview)
		{
			// With completedStayTime 3 and fadeOutTime 1, the row is removed 4 seconds after
			// completion.
			yield return new WaitForSeconds(overview.completedStayTime);
			Icon.CrossFadeAlpha(0f, overview.fadeOutTime, false);
			_Title.CrossFadeAlpha(0f, overview.fadeOutTime, false);
			yield return new WaitForSeconds(overview.fadeOutTime);
			topGoal.RemoveSubGoalItem(this, overview);
		}
		
		IEnumerator FailGoal(MissionGoalsOverview overview)
		{
			yield return new WaitForSeconds(overview.failedStayTime);
			Icon.CrossFadeAlpha(0f, overview.fadeOutTime, false);
			_Title.CrossFadeAlpha(0f, overview.fadeOutTime, false);
			yield return new WaitForSeconds(overview.fadeOutTime);
			topGoal.RemoveSubGoalItem(this, overview);
		}

		// loca
		public string GetLoca(string param)
		{
			float countdown;
			int countdownSeconds, hours, achievedCount, requiredCount;
			switch(param)
			{
			case "Countdown":
				// Non-countdown goals read as 0. Example: 3725 seconds left gives 1 hour,
				// (3725/60)%60 = 2 minutes and 5 seconds, so 01:02:05. Below one hour the hours
				// part is dropped, so 125 gives 02:05, and a passed end time clamps to 00:00.
				countdown = goal.type == MissionGoal.GoalType.Countdown ? goal.endTime : 0f;
				countdownSeconds = Mathf.Max(0, Mathf.RoundToInt(countdown - ServerTime.time));
				hours = countdownSeconds / 3600;
				return (hours <= 0 ? string.Empty : hours.ToString("D2") + ":") +
						(countdownSeconds / 60 % 60).ToString("D2") + ":" +
						(countdownSeconds % 60).ToString("D2");
			case "AchievedCount":
				// Only Collect and Sectors goals report counts; other types show 0.
				achievedCount = goal.type == MissionGoal.GoalType.Collect || goal.type == MissionGoal.GoalType.Sectors ? goal.achieved : 0;
				return achievedCount.ToString();
			case "RequiredCount":
				requiredCount = goal.type == MissionGoal.GoalType.Collect || goal.type == MissionGoal.GoalType.Sectors ? goal.required : 0;
				return requiredCount.ToString();
			}
			// Unknown parameter names yield null.
			return null;
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
