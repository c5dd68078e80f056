/*
 * Shows a mission goal header with its sub goal rows stacked below it, and keeps the surrounding
 * layout in step. UpdateGoal routes each goal by title id to an existing row or a new one.
 * AddSubGoal and RemoveSubGoalItem position the rows and report each height change to the overview
 * through MoveGoals. The header removes itself when its last row goes, or, while it holds one row,
 * when that goal is hidden or completed or failed (after a stay and fade).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class MissionGoalTopItem : EvilBehaviour
	{
		[SerializeField]
		private Object Title;

		/// <summary>
		/// Kept in display order from top to bottom; each new row is placed relative to the last
		/// one.
		/// </summary>
		private List<MissionGoalSubItem> subGoals = new List<MissionGoalSubItem>();

		private UpgradeToTMPro _Title
		{
			get
			{
				return new UpgradeToTMPro(Title);
			}
		}
		
		public string Id { get; private set; }

		public float Height
		{
			get
			{
				return Title == null ? 0f : _Title.preferredHeight;
			}
		}
		
		public float TotalHeight
		{
			get
			{
				// Distance from the header's top to the bottom of the last row. Example: title
				// height 20, spaceTopSub 5 and a 16 high first row at y -25 give 16 + 25 = 41.
				return subGoals.Count == 0 ? Height : subGoals.Last().Height - subGoals.Last().transform.localPosition.y;
			}
		}

		public int SubGoalsCount
		{
			get
			{
				return subGoals.Count;
			}
		}
		
		public void Init(Loca.Entry title, MissionGoalsOverview overview)
		{
			gameObject.SetActive(true);
			
			Id = title.id;
			name = Id;

			var title0 = _Title;
			title0.rectTransform.GetComponent<CanvasRenderer>().SetAlpha(0f);
			
			var title1 = _Title;
			title1.s_text(LocaManager.Get(title));
			
			_Title.CrossFadeAlpha(1f, overview.fadeInTime, false);
		}
		
		public void Move(float delta)
		{
			transform.localPosition += new Vector3(0f, delta, 0f);
		}

		public bool Contains(string subGoalId)
		{
			return subGoals.Any(s => s.Id == subGoalId);
		}
		
		public void UpdateGoal(MissionGoal goal, MissionGoalsOverview overview)
		{
			// Cancels a pending header fade out, so a new or changed goal keeps the header shown.
			StopAllCoroutines();
			
			var subGoal = subGoals.FirstOrDefault(s => s.Id.Equals(goal.title.id));
			
			if(subGoal == null)
			{
				// A hidden goal without a row is ignored rather than created.
				if(goal.state == MissionGoal.State.Hidden)
					return;
				
				AddSubGoal(goal, overview);
			}
			else
			{
				subGoal.UpdateGoal(goal, overview);
			}
			
			_Title.CrossFadeAlpha(1f, overview.fadeInTime, false);
			
			// With a single row the header follows that goal's state; with several rows it waits
			// for them to be removed one by one.
			if(SubGoalsCount == 1)
			{
				switch(goal.state)
				{
				case MissionGoal.State.Completed:
					StartCoroutine(CompleteGoal(overview));
					break;
				case MissionGoal.State.Failed:
					StartCoroutine(FailGoal(overview));
					break;
				case MissionGoal.State.Hidden:
					overview.RemoveMissionGoalItem(this);
					break;
				}
			}
		}

		IEnumerator CompleteGoal(MissionGoalsOverview overview)
		{
			yield return new WaitForSeconds(overview.completedStayTime);
			_Title.CrossFadeAlpha(0f, overview.fadeOutTime, false);
			yield return new WaitForSeconds(overview.fadeOutTime);
			overview.RemoveMissionGoalItem(this);
		}
		
		IEnumerator FailGoal(MissionGoalsOverview overview)
		{
			yield return new WaitForSeconds(overview.failedStayTime);
			_Title.CrossFadeAlpha(0f, overview.fadeOutTime, false);
			yield return new WaitForSeconds(overview.fadeOutTime);
			overview.RemoveMissionGoalItem(this);
		}

		private void AddSubGoal(MissionGoal goal, MissionGoalsOverview overview)
		{
			var subGoal = ((GameObject)Instantiate(overview.subGoalPrototype.gameObject)).GetComponent<MissionGoalSubItem>();
			subGoal.transform.SetParent(transform, false);

			subGoal.Init(goal, this, overview);

			var pos = subGoal.transform.localPosition;
			var newHeight = subGoal.Height;
			if(subGoals.Count > 0)
			{
				// Each further row sits spaceSubSub below the last row's bottom. Example: a last
				// row at y -25 with height 16 and spaceSubSub 4 puts the new row at -45 and grows
				// the block by 20.
				pos.y = subGoals.Last().transform.localPosition.y - subGoals.Last().Height - overview.spaceSubSub;
				newHeight += overview.spaceSubSub;
			}
			else
			{
				pos.y = -Height - overview.spaceTopSub;
				newHeight += overview.spaceTopSub;
			}

			subGoal.transform.localPosition = pos;
			
			subGoals.Add(subGoal);
			// The growth of this block is passed to the overview's MoveGoals as a negative shift.
			overview.MoveGoals(this, -newHeight);
			
			subGoal.gameObject.SetActive(true);
		}

		public void RemoveSubGoalItem(MissionGoalSubItem subGoalItem, MissionGoalsOverview overview)
		{
			int removeAt = subGoals.IndexOf(subGoalItem);
			if(removeAt < 0)
				return;
			
			subGoals.RemoveAt(removeAt);
			
			// Rows below the removed one move up by its height plus spaceSubSub, and the overview
			// receives the same positive shift.
			float move = subGoalItem.Height + overview.spaceSubSub;
			for(int i = removeAt; i < subGoals.Count; i++)
				subGoals[i].Move(move);

			overview.MoveGoals(this, move);
			
			Destroy(subGoalItem.gameObject);
			
			// The header is removed from the overview once its last row is gone.
			if(SubGoalsCount == 0)
				overview.RemoveMissionGoalItem(this);
		}
	}
}
