/*
 * Shows a unit's full name above its head in screen space. It appears only for the local player's
 * own units inside a dungeon terrain they own, and only while forceShow or showAlways is set.
 * FloatingNamesPanel calls Init with the unit; InitUnit then hooks the unit's RendererWatcher,
 * region and name events, and DeinitUnit removes them. Positioning runs in the watcher's culled
 * update callback, and the text is hidden as soon as the renderer becomes invisible.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Seltalia.Shared;

namespace Seltalia.Client
{
	[UpdatePriority( -100 )]
	public class FloatingName : EvilBehaviour
	{
		public static bool forceShow = false;
		public static bool showAlways = false;

		[SerializeField]
		private UnityEngine.Object text;
		private UpgradeToTMPro _text  // For cutover to new TMP_Text[Pro] text implementation
		{
			get { return new UpgradeToTMPro( text ); }
		}

		[SerializeField]
		private Vector3 delta = 41 * Vector3.up;

		private static CommonBonePositionOffset positionAboveHead = new CommonBonePositionOffset { bone = Shared.CommonBones.AboveHead, positionOffset = new Vector3( 0, 0.2f, 0 ) };

		/// <summary>
		/// The unit whose events are currently hooked. DeinitUnit uses it to unhook them even after
		/// unit has been reassigned.
		/// </summary>
		private UnitClient initializedUnit;
		private UnitClient unit;
		private EvilHandPickupClient pickup;
		private RectTransform rectTransform;
		private bool isInDungeon = false;

		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();

			_text.s_text( string.Empty );

			InitUnit();
		}

		protected override void OnEvilDisable()
		{
			DeinitUnit();

			base.OnEvilDisable();
		}

		// Called by FloatingNamesPanel
		public void Init( UnitClient unit )
		{
			this.unit = unit;
			// Before the first enable, only the unit is stored; OnEvilEnable then runs InitUnit.
			if( WasEnabled )
				InitUnit();
		}

		private void InitUnit()
		{
			var newUnit = unit;
			// Unhooks any previous unit first, so the same handlers are not subscribed twice.
			DeinitUnit();
			
			if( newUnit == null || text == null )
				return;
			
			initializedUnit = newUnit;

			var rendererWatcher = UtilsClient.GetOrAddComponent<RendererWatcher>( newUnit );
			rendererWatcher.onBecameVisible += BecameVisible;
			rendererWatcher.onBecameInvisible += BecameInvisible;
			rendererWatcher.onEvilUpdateCulled += EvilUpdateCulled;

			pickup = newUnit.GetComponent<EvilHandPickupClient>();
			// Replaces a Unity fake-null result with a true null reference.
			pickup = pickup == null ? null : pickup;

			rectTransform = GetComponent<RectTransform>();

			newUnit.OnUnitRegionChanged += OnRegionChanged;
			// Sets the dungeon flag for the unit's current position right away instead of waiting
			// for the event.
			OnRegionChanged( EvilTerrain.GetTerrainContaining( newUnit.transform.position.ToPos() ) );

			_text.s_text( newUnit.FullName );
			newUnit.OnNameSuffixChanged += OnNameChanged;
		}

		private void DeinitUnit()
		{
			if( initializedUnit == null )
				return;
			var newUnit = initializedUnit;
			initializedUnit = null;

			var rendererWatcher = newUnit.GetComponent<RendererWatcher>();
			if( rendererWatcher != null )
			{
				rendererWatcher.onBecameVisible -= BecameVisible;
				rendererWatcher.onBecameInvisible -= BecameInvisible;
				rendererWatcher.onEvilUpdateCulled -= EvilUpdateCulled;
			}

			newUnit.OnUnitRegionChanged -= OnRegionChanged;
			newUnit.OnNameSuffixChanged -= OnNameChanged;

			pickup = null;
		}

		private void OnRegionChanged( EvilTerrain terrain )
		{
			// Inside terrain owned by someone else does not count as the player's dungeon.
			isInDungeon = terrain != null && terrain is InsideTerrain && terrain.GetComponent<EntityReference>().Owner == OwnerClient.Myself;
		}

		private void OnNameChanged()
		{
			if( text != null && unit != null )
				_text.s_text( unit.FullName );
		}

		private void BecameVisible( RendererWatcher RendererWatcher )
		{
		}

		private void BecameInvisible( RendererWatcher RendererWatcher )
		{
			_text.s_enabled( false );
		}

		private void EvilUpdateCulled( RendererWatcher RendererWatcher )
		{
			UnityEngine.Profiler.BeginSample( "FloatingName" );
			// The try/finally ends the profiler sample on the early return as well.
			try
			{
				if( !forceShow && !showAlways )
				{
					_text.s_enabled( false );
					return;
				}
				
				// Also hidden while the unit is picked up by the hand.
				_text.s_enabled( isInDungeon && unit.Owner == OwnerClient.Myself && (pickup == null || !pickup.IsPickedUp) );

				if( _text.enabled )
				{
					bool isInFront;
					Vector3 screenPosition = EvilUI.WorldToGUIPoint( positionAboveHead.GetPosition( unit.gameObject, Shared.CommonBones.None ), out isInFront ) + delta;
					rectTransform.anchoredPosition = screenPosition;
				}
			}
			finally
			{
				UnityEngine.Profiler.EndSample();
			}
		}
	}
}
