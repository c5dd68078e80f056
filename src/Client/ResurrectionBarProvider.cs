/*
 * Supplies the resurrection progress bar as the share of the synchronized duration already elapsed
 * in server time.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client {
	public class ResurrectionBarProvider : ProgressBarProvider {
		#region SynchedVars
		[Seltalia.Client.SynchFrom((ushort)0x6F90)]
		GameObject currentlyResurrecting;
		[Seltalia.Client.SynchFrom((ushort)0x0B2C)]
		float timeResurrectionFinishes;
		[Seltalia.Client.SynchFrom((ushort)0x5768)]
		float totalResurrectionDuration;
		#endregion SynchedVars

		public override ProgressBarType BarType {
			get {
				return ProgressBarType.Resurrection;
			}
		}

		public override float Progress {
			get {
				if (currentlyResurrecting == null) {
					return 0f;
				}
				// The duration is floored at 1 so zero never divides; finishing at 110 with
				// duration 20 at server time 100 gives 1 - 10 / 20 = 0.5. The result is not
				// clamped to 0..1 here.
				return 1f - (timeResurrectionFinishes - ServerTime.time) / Mathf.Max(totalResurrectionDuration, 1f);
			}
		}
	}
}
