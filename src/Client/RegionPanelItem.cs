/*
 * Holds one slot of the region panel: a unit icon and its count text.
 */
using System;
using Seltalia.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client {
	public class RegionPanelItem : EvilBehaviour {
		public Image icon;
		public UpgradeToTMPro _count { get { return new UpgradeToTMPro(count); } }
		[SerializeField]
		UnityEngine.Object count;
	}
}
