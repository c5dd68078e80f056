/*
 * Holds the background, icon and motivated Image references of a workstation slot.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class WorkstationSlot : EvilBehaviour
	{
        public Image slotBackground;
        public Image slotIcon;
        public Image motivated;
	}
}
