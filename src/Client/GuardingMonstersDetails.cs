/*
 * Holds the image slots of a guarding-monsters grid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class GuardingMonstersDetails : EvilBehaviour
	{
		public List<Image> slots = new List<Image>();
	}
}
