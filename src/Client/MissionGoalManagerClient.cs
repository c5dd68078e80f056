/*
 * Holds the client's synced mission goals, applies goal updates that arrive by RPC, notifies
 * listeners, and adds or removes minimap pings on objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	public class MissionGoalManagerClient : ManagerBehaviour<MissionGoalManagerClient>
	{
		public MiniMapPing questPingPrefab;

		[SynchFrom(16276)]
		MissionGoal[] missionGoals = new MissionGoal[0];

		public event Action<MissionGoal> OnMissionGoalUpdated;

		public IEnumerable<MissionGoal> GetActiveGoals()
		{
			return missionGoals.Where(g => g.state == MissionGoal.State.Active);
		}

		//--- RPC:
		[RPCTarget]
		private void UpdateMissionGoal(MissionGoal goal)
		{
			// Finds the stored goal equal to the incoming one by linear search, and logs an error
			// and stops if none matches. It then copies the state plus the fields for that goal's
			// type: counts for Collect and Sectors, end time for Countdown. Listeners receive the
			// incoming goal, not the stored one.
			int idx = 0;
			for (; idx < missionGoals.Length; ++idx)
			{
				if (missionGoals[idx].Equals(goal))
				{
					break;
				}
			}
			if (idx == missionGoals.Length)
			{
				Error(goal + " not found???", new object[0]);
				return;
			}

			missionGoals[idx].state = goal.state;

			switch (missionGoals[idx].type)
			{
				case MissionGoal.GoalType.Collect:
				case MissionGoal.GoalType.Sectors:
					Assert(!(goal == null), (missionGoals[idx] + "'s goal type does not match " + goal + "'s goal type?!"));
					missionGoals[idx].achieved = goal.achieved;
					missionGoals[idx].required = goal.required;
					break;

				case MissionGoal.GoalType.Countdown:
					Assert(!(goal == null), (missionGoals[idx] + "'s goal type does not match " + goal + "'s goal type?!"));
					missionGoals[idx].endTime = goal.endTime;
					break;

				default:
					break;
			}

			if (OnMissionGoalUpdated != null)
				OnMissionGoalUpdated(goal);
		}

		[RPCTarget]
		void AddPing(GameObject go, PingType pingType, bool silent)
		{
			MiniMapPing.CreatePing(go, pingType, silent);
		}

		[RPCTarget]
		void RemovePing(GameObject go, PingType pingType)
		{
            // Removes every ping provider of the given type on the object and leaves providers of
            // other types in place.
            MiniMapPingProvider[] pings = go.GetComponents<MiniMapPingProvider>();
			for (int i = 0; i < pings.Length; i++)
			{
				if (pings[i].PingType == pingType)
				{
					Destroy(pings[i]);
				}
			}
		}

		public MiniMapPing GetPingPrefab(PingType pingType)
		{
			// Returns the same prefab whatever the ping type.
			return questPingPrefab;
		}
	}
}
