/*
 * Draws one minimap marker for a MiniMapIconProvider in the scene. Init caches components from the
 * provider and its parents and builds the Image, adding a colored child overlay for PlayerColored.
 * It also parents the icon under a minimap layer chosen by icon type, and for the ownership-based
 * types by owner through an OwnerChanged subscription. Each update moves the icon to the
 * provider's minimap position, or turns it off while carried, dead and not ours, or hidden by fog
 * or cloak. OnEvilDisable drops the owner subscription, and OnEvilEnable repeats Init once a
 * provider and minimap are known.
 */
using UnityEngine;
using UnityEngine.UI;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class MiniMapIcon : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
	{	
		/// <summary>
		/// For PlayerColored this points to the ColoredIcon child after CreateIcon, otherwise to
		/// the Image on this object; OwnerChanged tints whichever one it holds.
		/// </summary>
		private Image icon;

		private MiniMapIconProvider provider;
		
		private MiniMap minimap;
		
		private EvilHandPickupClient pickup;
		private CombatClient combat;
		private EntityReference entityRef;
		private FogOfWarHide fogOfWar;
		private DungeonCloakHide cloak;
		
		/// <summary>
		/// Tints used by FriendOrFoe: green for own entities, red for enemies, yellow for any other
		/// owner.
		/// </summary>
		private static Color myColor = new Color(0.0f, 1.0f, 0.0f, 1.0f);
		private static Color alliedColor = new Color(1.0f, 1.0f, 0.0f, 1.0f);
		private static Color enemyColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);

		void IEvilUpdate.EvilUpdate()
		{
			if(provider == null)
				return;

			bool visible = true;
			// hide if someone is carrying the marker
			if(pickup != null && pickup.IsReallyPickedUp)
				visible = false;
			// hide dead entities
			else if(combat != null && !combat.Alive && entityRef.Owner != OwnerClient.Myself)
				visible = false;
			// hide if we are not visible
			else if(provider.HiddenByFow)
			{
				// Fog and cloak are only checked for types whose HiddenByFow is true (FriendOrFoe,
				// HideInFow); either one reporting invisible hides the icon.
				if(fogOfWar != null && !fogOfWar.IsVisible)
					visible = false;
				if(cloak != null && !cloak.IsVisible)
					visible = false;
			}
			
			// Position is only refreshed while shown, so a hidden icon keeps its last spot.
			if(visible)
				transform.localPosition = MiniMap.GetPositionOnMiniMap(provider.transform.position);
			// The root Image and icon differ only for PlayerColored, where both the base sprite
			// and its colored overlay must be toggled.
			GetComponent<Image>().enabled = visible;
			icon.enabled = visible;
		}

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			
			// Re-enabling after an earlier Init rebuilds the icon and re-subscribes to
			// OwnerChanged, which OnEvilDisable removed.
			if(provider != null && minimap != null)
				Init(provider, minimap);
		}

		public void Init(MiniMapIconProvider provider, MiniMap minimap)
		{
			this.provider = provider;
			this.minimap = minimap;
			this.pickup = provider.GetComponent<EvilHandPickupClient>();
			this.combat = provider.GetComponentInParent<CombatClient>();
			this.fogOfWar = provider.GetComponentInParent<FogOfWarHide>();
			this.cloak = provider.GetComponentInParent<DungeonCloakHide>();
			this.entityRef = provider.GetComponentInParent<EntityReference>();

			CreateIcon();

			// Special icons go to the special layer and all others to the neutral layer; for
			// FriendOrFoe and PlayerColored the OwnerChanged call below moves them again to the
			// own or enemy layer.
			transform.SetParent(provider.iconType == MiniMapIconProvider.MiniIconType.Special ? minimap.SpecialLayer : minimap.NeutralLayer, false);
			transform.rotation = Quaternion.identity;

			switch(provider.iconType)
			{
			case MiniMapIconProvider.MiniIconType.FriendOrFoe:
			case MiniMapIconProvider.MiniIconType.PlayerColored:
				LoggingBase<Object>.Assert(this, entityRef != null, "MiniMapIconProvider has no EntityReference (no server side?), so FriendOrFoe mode does not work");
				if(entityRef != null)
				{
					entityRef.OwnerChanged += OwnerChanged;
					// Called once by hand with the current owner so the first layer and color are
					// set without waiting for a change.
					OwnerChanged(entityRef, entityRef.Owner, entityRef.Owner);
				}
				break;
			}
		}

		protected override void OnEvilDisable()
		{
			if(provider == null)
				return;
			
			if(entityRef != null)
			{
				switch(provider.iconType)
				{
				case MiniMapIconProvider.MiniIconType.FriendOrFoe:
				case MiniMapIconProvider.MiniIconType.PlayerColored:
					entityRef.OwnerChanged -= OwnerChanged;
					break;
				}
			}
			
			base.OnEvilDisable();
		}

		private void CreateIcon()
		{
			icon = UtilsClient.GetOrAddComponent<Image>(this);
			icon.sprite = provider.Sprite;
			// Both anchors at zero pin the icon to its parent's lower left corner; SetNativeSize
			// then sizes it to the sprite.
			icon.rectTransform.anchorMax = Vector2.zero;
			icon.rectTransform.anchorMin = Vector2.zero;
			icon.SetNativeSize();
			
			if(provider.iconType == MiniMapIconProvider.MiniIconType.PlayerColored)
			{
				Transform colored = transform.Find("ColoredIcon");
				// Reuses an existing ColoredIcon child, so repeated Init calls from OnEvilEnable
				// do not stack overlays; icon then refers to the child, so only the overlay gets
				// tinted.
				icon = colored != null ? colored.GetComponent<Image>() : new GameObject("ColoredIcon").AddComponent<Image>();
				icon.transform.SetParent(transform, false);
				icon.sprite = provider.ColoredSprite;
				icon.rectTransform.anchoredPosition = Vector2.zero;
				icon.SetNativeSize();
			}
		}

		private void OwnerChanged(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner)
		{
			// Any owner other than the local player, allied or not, goes to the enemy layer.
			transform.SetParent(newOwner != OwnerClient.Myself ? minimap.EnemyLayer : minimap.OwnLayer, false);
			
			switch(provider.iconType)
			{
			case MiniMapIconProvider.MiniIconType.FriendOrFoe:
				icon.color = newOwner == OwnerClient.Myself ? myColor : OwnerClient.AreEnemies(newOwner, OwnerClient.Myself) ? enemyColor : alliedColor;
				break;
			case MiniMapIconProvider.MiniIconType.PlayerColored:
				// Non-human owners stay white; human owners take the PlayerColor from that owner's
				// PlayerStatsClient instance.
				icon.color = !OwnerClient.IsOwnerHuman(newOwner) ? Color.white : ManagerBehaviour<PlayerStatsClient>.GetInstance(newOwner).PlayerColor;
				break;
			}
		}

		EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
		{
			get { return _Debug_Updater; }
			set { _Debug_Updater = value; }
		}
	}
}
