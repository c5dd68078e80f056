/*
 * Builds the arena's ring menu from the base menu, replacing each generic tier entry with the
 * training entry it resolves to for this room. It also re-raises working-unit changes whenever the
 * trainee of a workstation's upgrade-ring gimmick changes. The result goes into one array that is
 * kept and reused, so each call returns the same array instance.
 */
using UnityEngine;
using Seltalia.Shared;
using System;

namespace Seltalia.Client
{
	public class ArenaClient : RoomWithWorkstationsClient
	{
        public override string RoomRemoteType { get { return "Arena"; } }

		public override RingMenuItemClient[] GetRingMenu()
		{
			RingMenuItemClient[] items = base.GetRingMenu();
			// The cache is allocated only on the first call, sized from that first base menu.
			if (myCache == null)
			{
				myCache = new RingMenuItemClient[items.Length];
				Array.Copy(items, myCache, myCache.Length);
			}
			for (int i = 0; i < items.Length; i++)
			{
				// Each slot starts as the base entry, so a tier item with no matching training
				// item stays in the menu as itself.
				myCache[i] = items[i];
				MonsterTrainingGenericTierItemClient item = items[i] as MonsterTrainingGenericTierItemClient;
				if (item != null)
				{
					MonsterTrainingItemClient train = item.FindTrainingItem(this);
					if (train != null)
						myCache[i] = train;
				}
			}
			return myCache;
		}
		private RingMenuItemClient[] myCache;

        protected override void RegisterWorkstationCallbacks(WorkstationClient workstation, bool register)
        {
            base.RegisterWorkstationCallbacks(workstation, register);
            UpgradeRingGimmickClient gimmick = workstation.GetComponent<UpgradeRingGimmickClient>();
            if (gimmick != null)
            {
                // Unregistering removes the same handler that registering added, so a workstation
                // that leaves the room stops raising working-unit changes.
                if (register)
                    gimmick.OnTraineeChanged += RaiseWorkingUnitsChanged;
                else
                    gimmick.OnTraineeChanged -= RaiseWorkingUnitsChanged;
            }
        }
	}
}
