/*
 * A faction choice button that hides itself and blocks clicks when its faction is not available,
 * and shows its two selection images on demand.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Seltalia.Shared;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class FactionSelectButton : EvilBehaviour
	{
		public PlayerFaction Faction;

		[SerializeField]
		private Image selected;

		[SerializeField]
		private Image selectedTick;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			
			var available = GlobalDlcManager.IsFactionAvailable( Faction );

			var button = GetComponent<Button>();
			if( button != null )
				button.interactable = available;

			gameObject.SetActive( available );
		}

		/// <summary>
		/// Write-only. Each image is optional and is skipped when unassigned.
		/// </summary>
		public bool IsSelected
		{
			set
			{
				if( selected != null )
					selected.gameObject.SetActive( value );
				if( selectedTick != null )
					selectedTick.gameObject.SetActive( value );
			}
		}
	}
}
