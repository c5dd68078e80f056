/*
 * Keeps a game object alive until every registered reason callback reports Done. Each EvilUpdate
 * runs the callbacks and drops those that are finished; once none remain, the object is destroyed
 * if deletion was requested, or only this component is removed if not.
 */
using System;
using System.Collections.Generic;
using Seltalia.Client;
using UnityEngine;

namespace Seltalia.Client
{
	public class PostponeDeletion : EvilBehaviour, IEvilUpdate
	{
		bool deleteRequest;
		List<Func<GameObject, PostponeResult>> reasons = new List<Func<GameObject, PostponeResult>>();

		public enum PostponeResult { Postpone, Done, POSTPONE = Postpone, CAN_BE_DELETED = Done }	

		void IEvilUpdate.EvilUpdate()
		{
			CheckDelete();
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			// An object without EntityReference is treated as already requested for deletion.
			if (GetComponent<EntityReference>() == null)
			{
				deleteRequest = true;
			}
		}

		public void OnServerDelete()
		{
			deleteRequest = true;
			if (!CheckDelete())
			{
				DisableGameLogic();
			}
		}

		void DisableGameLogic()
		{
		}
		
		bool CheckDelete()
		{
			var postpone = PostponeReasonsActive();
			if (!deleteRequest)
			{
				if (postpone == PostponeResult.Done)
				{
					Destroy(this);
				}
				return false;
			}
			if (postpone == PostponeResult.Postpone)
			{
				return false; // not done yet
			}
			Destroy(gameObject);
			return true;
		}

		public void AddReason(Func<GameObject, PostponeResult> check)
		{
			reasons.Add(check);
		}

		PostponeResult PostponeReasonsActive()
		{
			for (int i = 0; i < reasons.Count; i++)
			{
				if (reasons[i](gameObject) == PostponeResult.Done)
				{
					// Stepping i back makes the loop examine slot i again after the removal.
					reasons.RemoveAtUnsorted(i);
					i--;
				}
			}
			return reasons.Count>0 ? PostponeResult.Postpone : PostponeResult.Done;
		}

	}
}
