/*
 * Yes/no dialog that exposes the faction chosen in its selection box, or PlayerFaction.Any when no
 * box is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class FactionSelectionDialog : YesNoDialog
	{
		[SerializeField]
		private FactionSelectionBox factionSelection;

		public PlayerFaction SelectedFaction
		{
			get { return factionSelection != null ? factionSelection.SelectedFaction : PlayerFaction.Any; }
		}
	}
}
