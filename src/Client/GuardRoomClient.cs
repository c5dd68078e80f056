/*
 * Client side of the guard room, holding the synchronised array of monsters guarding it and
 * raising an event each time the array is replaced.
 */
using UnityEngine;
using System;

namespace Seltalia.Client
{
	public class GuardRoomClient : RoomWithWorkstationsClient
	{
		/// <summary>
		/// Starts as an empty array rather than null, so readers can iterate it before the first
		/// sync.
		/// </summary>
		private GameObject[] guardingMonsters = new GameObject[0];
		public event Action OnGuardingMonstersChanged;

		[SynchFrom(21860)]
		public GameObject[] GuardingMonsters
		{
			get{ return guardingMonsters; }
			set { guardingMonsters = value; if (OnGuardingMonstersChanged != null) OnGuardingMonstersChanged(); }
		}

        public override string RoomRemoteType { get { return "GuardRoom"; } }
	}
}
