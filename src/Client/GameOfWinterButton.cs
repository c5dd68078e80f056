/*
 * When A Game of Winter is not owned, hides this button and closes the gap by shifting each listed
 * button up one slot.
 */
using Seltalia.Internal.Client;
using System.Collections.Generic;
using UnityEngine;

namespace Seltalia.Client
{
	public class GameOfWinterButton : EvilBehaviour
	{
		[SerializeField]
		private List<RectTransform> buttonsToMoveUp = new List<RectTransform>();

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			if(!GlobalDlcManager.AGameOfWinter.IsOwned)
			{
				// Walks backwards so each position is read before it is overwritten: with A, B, C,
				// C takes B's spot, B takes A's, and A then takes this button's.
				for(int i = buttonsToMoveUp.Count - 1; i > 0; i--)
				{
					buttonsToMoveUp[i].anchoredPosition = buttonsToMoveUp[i - 1].anchoredPosition;
				}
				if(buttonsToMoveUp.Count > 0)
				{
					buttonsToMoveUp[0].anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
				}
				gameObject.SetActive(false);
			}
		}
	}
}
