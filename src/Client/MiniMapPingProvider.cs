/*
 * Tags a GameObject as the source of a minimap ping of a given PingType. Once Init has set the
 * type and EvilStart has marked it initialized, each enable adds it to the static All list and
 * raises OnProviderInitialized. It also forwards parent region changes through
 * OnProviderRegionChanged and, unless silent, plays a sound for quest pings. Each disable reverses
 * this and raises OnProviderDisabled.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Client
{
	public class MiniMapPingProvider : EvilBehaviour
	{
		/// <summary>
		/// False until EvilStart, so enabling before start neither registers nor plays a sound.
		/// </summary>
		private bool initialized;
		private bool silent;
		
		public static event Action<MiniMapPingProvider> OnProviderInitialized;
		public event Action<MiniMapPingProvider> OnProviderDisabled;
		public event Action<MiniMapPingProvider, EvilTerrain> OnProviderRegionChanged;
		
		public static List<MiniMapPingProvider> All = new List<MiniMapPingProvider>();
		
		public PingType PingType { get; private set; }

		public void Init(PingType pingType, bool silent = false)
		{
			this.PingType = pingType;
			this.silent = silent;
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
			if(OnProviderInitialized != null)
				OnProviderInitialized(this);
			
			// register to changes
			var er = GetComponentInParent<EntityReference>();
			if(er != null)
				er.RegionChanged += RegionChanged;

			// play sound on first ping
			if(!silent)
			{
				switch(PingType)
				{
				case PingType.Quest:
					SoundManager.PlaySound(gameObject, "ui_mapping", false);
					break;
				}
			}
		}
		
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
	}
}
