/*
 * Marks a scene object that should appear on the minimap and publishes its lifetime to listeners.
 * Each enable after EvilStart adds it to the static All list, raises the static OnProviderEnabled
 * event and forwards the parent EntityReference's region changes through OnProviderRegionChanged.
 * Each disable undoes this and raises OnProviderDisabled. Its sprites and fog rule are read by the
 * icon that draws it.
 */
using UnityEngine;
using System;

namespace Seltalia.Client
{
	public class MiniMapIconProvider : EvilBehaviour
	{
		[SerializeField]
		private Sprite sprite;
		[SerializeField]
		private Sprite coloredSprite;
		[SerializeField]
		public MiniIconType iconType;

		/// <summary>
		/// Stays false until EvilStart, so an enable before start does not register; EvilStart then
		/// registers it itself.
		/// </summary>
		private bool initialized;
		
		public static event Action<MiniMapIconProvider> OnProviderEnabled;
		public event Action<MiniMapIconProvider> OnProviderDisabled;
		public event Action<MiniMapIconProvider, EvilTerrain> OnProviderRegionChanged;
		

		public static System.Collections.Generic.List<MiniMapIconProvider> All = new System.Collections.Generic.List<MiniMapIconProvider>();

		public virtual Sprite Sprite 
		{
			get { return sprite; }
		}
		
		public virtual Sprite ColoredSprite 
		{
			get { return coloredSprite; }
		}

		/// <summary>
		/// True only for FriendOrFoe and HideInFow; the icon then consults fog of war and cloak
		/// visibility.
		/// </summary>
		public virtual bool HiddenByFow
		{
			get 
			{ 
				switch(iconType)
				{
				case MiniIconType.FriendOrFoe:
				case MiniIconType.HideInFow:
					return true;
				default:
					return false;
				}
			}
		}
		
		protected override void EvilStart()
		{
			base.EvilStart();
			initialized = true;
			Init();
		}
		
		protected override void OnEvilEnable()
		{
			base.OnEvilEnable();
			Init();
		}

		private void Init()
		{
			if(!initialized)
				return;

			// we are enabled
			All.Add(this);
			if(OnProviderEnabled != null)
				OnProviderEnabled(this);
			
			// register to changes
			var er = GetComponentInParent<EntityReference>();
			if(er != null)
				er.RegionChanged += RegionChanged;
		}
		
		/// <summary>
		/// Runs whether or not Init registered; removing a provider that is not in All leaves the
		/// list unchanged.
		/// </summary>
		protected override void OnEvilDisable()
		{
			// unregister our own region changes
			var er = GetComponentInParent<EntityReference>();
			if(er != null)
				er.RegionChanged -= RegionChanged;
			
			// send event that we are disabled
			All.Remove(this);
			if(OnProviderDisabled != null)
				OnProviderDisabled(this);
			
			base.OnEvilDisable();
		}
		
		private void RegionChanged(EntityReference er, EvilTerrain terrain)
		{
			if(OnProviderRegionChanged != null)
				OnProviderRegionChanged(this, terrain);
		}

		public virtual Vector3 GetPosition()
		{
			return transform.position;
		}

		public enum MiniIconType
		{
			Default,
			FriendOrFoe,
			HideInFow,
			PlayerColored,
			Special
		}
	}
}
