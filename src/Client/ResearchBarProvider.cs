/*
 * Supplies the research progress bar from the synchronized item being researched, giving 0 while
 * nothing is set.
 */
using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client {
	public class ResearchBarProvider : ProgressBarProvider {
		#region SynchedVars
		[Seltalia.Client.SynchFrom((ushort)0x67B6)]
		ProducedResearchItemClient currentlyResearching;
		#endregion SynchedVars

		public override ProgressBarType BarType {
			get {
				return ProgressBarType.Research;
			}
		}

		public override float Progress {
			get {
				if (currentlyResearching == null) {
					return 0;
				}
				return currentlyResearching.GetProgress();
			}
		}
	}
}
