/*
 * Mirrors a player's focus points and their maximum from synced values, and raises
 * OnFocusPointsChanged when either synced id updates.
 */
using Seltalia.Shared;
using System;
using UnityEngine;

namespace Seltalia.Client
{
	public class ImpersonateManagerClient : ManagerBehaviour<ImpersonateManagerClient>
	{
		public event Action OnFocusPointsChanged;

		[SynchFrom(47073)]
		public Int32 FocusPoints { get; private set; }

		[SynchFrom(24003)]
		public float focusPointsMax { get; private set; }
		/// <summary>
		/// The cast truncates, so 9.8 gives 9.
		/// </summary>
		public Int32 FocusPointsMax { get { return (int)focusPointsMax; } }

		[SynchFrom(24003)]
		[SynchFrom(47073)]
		void FocusPointsChanged()
		{
			if (OnFocusPointsChanged != null)
				OnFocusPointsChanged();
		}
	}
}
