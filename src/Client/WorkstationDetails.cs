/*
 * Card for one workstation in the details panel: the container fills its images, stores the
 * workstation and calls Select to toggle the highlight.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Seltalia.Client
{
	public class WorkstationDetails : EvilBehaviour
	{
		public Image workstationIcon;

		public List<WorkstationSlot> workstationSlots;

		public Image outcomeBase;
		public UpdateableImage outcomeBackground;
		public UpdateableImage outcome;

		public Image selected;
		public Image backGlow;

		/// <summary>
		/// Not serialized; the container assigns it after instantiating the card.
		/// </summary>
		[NonSerialized]
		public WorkstationClient workstation;

		public void Select(bool isSelected)
		{
			selected.gameObject.SetActive(isSelected);
		}
	}
}
