/*
 * Spawns the GUI prefab for the local player's faction as a child and destroys it on disable. The
 * initialized flag makes the first enable do nothing, so EvilStart does the first spawn. Later
 * enables spawn a fresh copy, unless a SceneUI exists.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class FactionUI : EvilBehaviour
	{
		[SerializeField]
		private GameObject hordeGUI;

		[SerializeField]
		private GameObject demonGUI;

		[SerializeField]
		private GameObject undeadGUI;

		private GameObject currentGUI;

		private bool initialized;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			Init();
		}

		protected override void EvilStart()
		{
			base.EvilStart();

			initialized = true;

			Init();
		}

		private void Init()
		{
			if( !initialized )
				return;
			
			// Don't display if a different UI is already active
			if( FindObjectOfType<SceneUI>() != null )
				return;

			var playerStats = ManagerBehaviour<PlayerStatsClient>.Instance;
			if( playerStats == null )
				return;
			
			GameObject prototype = null;
			switch( playerStats.CurrentFaction )
			{
				case PlayerFaction.Horde:
					prototype = hordeGUI;
					break;

				case PlayerFaction.Demon:
					prototype = demonGUI;
					break;

				case PlayerFaction.Undead:
					prototype = undeadGUI;
					break;

				// Hero, Random and any other faction share the horde GUI.
				case PlayerFaction.Hero:
				case PlayerFaction.Random:
				default:
					prototype = hordeGUI;
					break;
			}
			if( prototype != null )
			{
				currentGUI = Instantiate( prototype );
				currentGUI.name = prototype.name;
				currentGUI.transform.SetParent( transform, false );
				// Made the first sibling so it draws behind this object's other UI children.
				currentGUI.transform.SetAsFirstSibling();
			}
		}

		protected override void OnEvilDisable()
		{
			base.OnEvilDisable();

			if( currentGUI != null )
				Destroy( currentGUI );
		}
	}
}
