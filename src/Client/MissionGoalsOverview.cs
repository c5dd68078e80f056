using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The HUD list of mission goals: one MissionGoalTopItem for each top goal, stacked from the
	/// top, each with its sub-goals. It follows MissionGoalManagerClient's updates; items fade as
	/// the timings here say.
	/// </summary>
	public class MissionGoalsOverview : EvilBehaviour
	{
		public MissionGoalTopItem topGoalPrototype;
		public MissionGoalSubItem subGoalPrototype;

		public Sprite activeIcon;
		public Sprite completedIcon;
		public Sprite failedIcon;

		public float fadeInTime = 0.5f;
		public float fadeOutTime = 0.5f;
		public float completedStayTime = 3f;
		public float failedStayTime = 3f;

		/// <summary>Space between two top goals, between a top goal and its first sub-goal, and between sub-goals.</summary>
		public float spaceTopTop = 10f;
		public float spaceTopSub = 4f;
		public float spaceSubSub = 2f;

		readonly List<MissionGoalTopItem> topGoals = new List<MissionGoalTopItem>();
		MissionGoalManagerClient manager;

		protected override void EvilStart()
		{
			base.EvilStart();
			manager = ManagerBehaviour<MissionGoalManagerClient>.Instance;
			if (manager == null)
				return;
			manager.OnMissionGoalUpdated += UpdateGoal;
			foreach (var goal in manager.GetActiveGoals())
				UpdateGoal(goal);
		}

		protected override void EvilDestroy()
		{
			if (manager != null)
				manager.OnMissionGoalUpdated -= UpdateGoal;
			base.EvilDestroy();
		}

		void UpdateGoal(MissionGoal goal)
		{
			var top = topGoals.Find(t => t.Id == goal.topGoal.id);
			if (top == null)
			{
				if (goal.state == MissionGoal.State.Hidden)
					return;
				top = ((GameObject)Instantiate(topGoalPrototype.gameObject)).GetComponent<MissionGoalTopItem>();
				top.transform.SetParent(transform, false);
				var pos = top.transform.localPosition;
				if (topGoals.Count > 0)
				{
					var last = topGoals[topGoals.Count - 1];
					pos.y = last.transform.localPosition.y - last.TotalHeight - spaceTopTop;
				}
				top.transform.localPosition = pos;
				topGoals.Add(top);
				top.Init(goal.topGoal, this);
			}
			top.UpdateGoal(goal, this);
		}

		/// <summary>Moves the top goals below the given one by delta.</summary>
		public void MoveGoals(MissionGoalTopItem above, float delta)
		{
			for (int i = topGoals.IndexOf(above) + 1; i < topGoals.Count; i++)
				topGoals[i].Move(delta);
		}

		/// <summary>Removes the top goal and moves the ones below it up into its place.</summary>
		public void RemoveMissionGoalItem(MissionGoalTopItem item)
		{
			int index = topGoals.IndexOf(item);
			if (index < 0)
				return;
			MoveGoals(item, item.TotalHeight + spaceTopTop);
			topGoals.RemoveAt(index);
			Destroy(item.gameObject);
		}
	}
}
