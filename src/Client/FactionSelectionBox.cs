/*
 * Keeps at most one of a list of faction buttons marked as selected and reports its faction to the
 * server. In a save game the faction is fixed: every button is made non-interactable and the local
 * player's faction is selected, and this is reapplied when the scene or the player slots change.
 * Otherwise the first button is selected on enable, and the directional Select methods move the
 * selection to the nearest interactable button. SelectFaction is the only place that assigns the
 * selection and sends the server update.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class FactionSelectionBox : EvilBehaviour
	{
		[SerializeField]
		private List<FactionSelectButton> factions = new List<FactionSelectButton>();
		/// <summary>
		/// Null until something is selected; SelectedFaction then reports PlayerFaction.Any.
		/// </summary>
		private FactionSelectButton selectedFaction;

		public PlayerFaction SelectedFaction
		{
			get { return selectedFaction != null ? selectedFaction.Faction : PlayerFaction.Any; }
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			if( NetworkClient.Instance != null )
			{
				if( NetworkClient.Instance.CurrentScene.IsSaveGame() )
				{
					// Save games lock the choice to the faction already stored for the local
					// player.
					for( int i = 0; i < factions.Count; ++i )
					{
						factions[i].GetComponent<Button>().interactable = false;
						if( factions[i].Faction == NetworkClient.Instance.LocalPlayer.Faction )
							SelectFaction( factions[i] );
					}
				}
				else
				{
					if( factions.Count > 0 )
						SelectFaction( factions[0] );
				}
			}
			else
			{
				if( factions.Count > 0 )
					SelectFaction( factions[0] );
			}

			if( NetworkClient.Instance != null )
			{
				// Subscribed after the initial selection and removed again in OnEvilDisable, so
				// the handlers run only while the box is enabled.
				NetworkClient.Instance.OnCurrentSceneChanged += SceneChanged;
				NetworkClient.Instance.PlayerSlotsChanged += PlayerSlotsChanged;
			}
		}

		protected override void OnEvilDisable()
		{
			if( NetworkClient.Instance != null )
			{
				NetworkClient.Instance.OnCurrentSceneChanged -= SceneChanged;
				NetworkClient.Instance.PlayerSlotsChanged -= PlayerSlotsChanged;
			}

			base.OnEvilDisable();
		}

		/// <summary>
		/// Reapplies the save-game lock when the scene changes. In a new game the current selection
		/// is left as it is.
		/// </summary>
		private void SceneChanged()
		{
			if( NetworkClient.Instance.LocalPlayer != null )
			{
				if( NetworkClient.Instance.CurrentScene.IsSaveGame() )
				{
					for( int i = 0; i < factions.Count; ++i )
					{
						factions[i].GetComponent<Button>().interactable = false;
						if( factions[i].Faction == NetworkClient.Instance.LocalPlayer.Faction )
							SelectFaction( factions[i] );
					}
				}
			}
		}

		/// <summary>
		/// Unlike SceneChanged, this only reselects the stored faction and does not change
		/// interactability.
		/// </summary>
		private void PlayerSlotsChanged()
		{
			if( NetworkClient.Instance.LocalPlayer != null )
			{
				if( NetworkClient.Instance.CurrentScene.IsSaveGame() )
				{
					for( int i = 0; i < factions.Count; ++i )
					{
						if( factions[i].Faction == NetworkClient.Instance.LocalPlayer.Faction )
							SelectFaction( factions[i] );
					}
				}
			}
		}

		public void SelectFaction( FactionSelectButton factionButton )
		{
			// All buttons are cleared first, so passing null leaves nothing selected.
			for( int i = 0; i < factions.Count; ++i )
			{
				factions[i].IsSelected = false;
			}
			selectedFaction = factionButton;
			if( factionButton != null )
			{
				factionButton.IsSelected = true;
				if( NetworkClient.Instance != null )
				{
					// No server update is sent in a save game, where this path only changes the
					// highlight.
					if( !NetworkClient.Instance.CurrentScene.IsSaveGame() )
					{
						// Notify the server
						RNetworkServer.SetFaction( NetworkClient.Instance.LocalPlayerUniqueID, factionButton.Faction, UtilsClient.GetAvailableFactions() );
					}
				}
			}
		}

		/// <summary>
		/// Picks the interactable button to the right. It scans in list order and accepts a
		/// candidate only when neither its horizontal gap nor its vertical offset exceeds the best
		/// found so far. Example from (0,0): A at (100,50) is taken first, then B at (80,10)
		/// replaces it, since 80 ≤ 100 and 10 ≤ 50. With nothing selected, the first button is
		/// chosen.
		/// </summary>
		public void SelectRight()
		{
			if( selectedFaction != null )
			{
				FactionSelectButton right = null;
				float minXDistance = float.MaxValue;
				float minYDistance = float.MaxValue;

				for( int i = 0; i < factions.Count; ++i )
				{
					if( selectedFaction == factions[i] || !factions[i].GetComponent<Button>().interactable )
						continue;

					float xDistance = factions[i].transform.position.x - selectedFaction.transform.position.x;
					if( xDistance <= 0 || xDistance > minXDistance )
						continue;

					float yDistance = Mathf.Abs( factions[i].transform.position.y - selectedFaction.transform.position.y );
					if( yDistance > minYDistance )
						continue;

					minXDistance = xDistance;
					minYDistance = yDistance;
					right = factions[i];
				}

				if( right != null )
					SelectFaction( right );
			}
			else
			{
				if( factions.Count > 0 )
					SelectFaction( factions[0] );
			}
		}

		/// <summary>
		/// Mirror of SelectRight for buttons with a smaller x position.
		/// </summary>
		public void SelectLeft()
		{
			if( selectedFaction != null )
			{
				FactionSelectButton left = null;
				float minXDistance = float.MaxValue;
				float minYDistance = float.MaxValue;

				for( int i = 0; i < factions.Count; ++i )
				{
					if( selectedFaction == factions[i] || !factions[i].GetComponent<Button>().interactable )
						continue;

					float xDistance = selectedFaction.transform.position.x - factions[i].transform.position.x;
					if( xDistance <= 0 || xDistance > minXDistance )
						continue;

					float yDistance = Mathf.Abs( factions[i].transform.position.y - selectedFaction.transform.position.y );
					if( yDistance > minYDistance )
						continue;

					minXDistance = xDistance;
					minYDistance = yDistance;
					left = factions[i];
				}

				if( left != null )
					SelectFaction( left );
			}
			else
			{
				if( factions.Count > 0 )
					SelectFaction( factions[0] );
			}
		}

		/// <summary>
		/// Same scan with the axes swapped: candidates must lie strictly above and are ranked by
		/// vertical gap and horizontal offset.
		/// </summary>
		public void SelectUp()
		{
			if( selectedFaction != null )
			{
				FactionSelectButton up = null;
				float minXDistance = float.MaxValue;
				float minYDistance = float.MaxValue;

				for( int i = 0; i < factions.Count; ++i )
				{
					if( selectedFaction == factions[i] || !factions[i].GetComponent<Button>().interactable )
						continue;

					float yDistance = factions[i].transform.position.y - selectedFaction.transform.position.y;
					if( yDistance <= 0 || yDistance > minYDistance )
						continue;
					
					float xDistance = Mathf.Abs( selectedFaction.transform.position.x - factions[i].transform.position.x );
					if( xDistance > minXDistance )
						continue;

					minXDistance = xDistance;
					minYDistance = yDistance;
					up = factions[i];
				}

				if( up != null )
					SelectFaction( up );
			}
			else
			{
				if( factions.Count > 0 )
					SelectFaction( factions[0] );
			}
		}

		/// <summary>
		/// Mirror of SelectUp for buttons below the current one.
		/// </summary>
		public void SelectDown()
		{
			if( selectedFaction != null )
			{
				FactionSelectButton down = null;
				float minXDistance = float.MaxValue;
				float minYDistance = float.MaxValue;

				for( int i = 0; i < factions.Count; ++i )
				{
					if( selectedFaction == factions[i] || !factions[i].GetComponent<Button>().interactable )
						continue;

					float yDistance = selectedFaction.transform.position.y - factions[i].transform.position.y;
					if( yDistance <= 0 || yDistance > minYDistance )
						continue;
					
					float xDistance = Mathf.Abs( selectedFaction.transform.position.x - factions[i].transform.position.x );
					if( xDistance > minXDistance )
						continue;

					minXDistance = xDistance;
					minYDistance = yDistance;
					down = factions[i];
				}

				if( down != null )
					SelectFaction( down );
			}
			else
			{
				if( factions.Count > 0 )
					SelectFaction( factions[0] );
			}
		}
	}
}
