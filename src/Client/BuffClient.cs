/*
 * Client-side view of one buff. Its type, caster, icon name and localisation entries arrive
 * through SynchFrom-marked members, and GetLoca turns the title or description into text on
 * request.
 */
using Seltalia.Shared;
using static Seltalia.Shared.Loca;


using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class BuffClient : EvilBehaviour, ILocaProviderGeneric, ILocaProvider<Upgrade>
	{
		[SynchFrom]
		public BuffType BuffType;
		
		[SynchFrom(Synch.LocaName.exists)]
		public bool HasLocaName { get; private set; }
		
		[SynchFrom(Synch.LocaName.Icon)]
		private string sprite { get; set; }
		
		/// <summary>
		/// Calls EvilUI.LoadSprite with the synced name on each read and stores nothing here.
		/// </summary>
		public Sprite Icon
		{
			get
			{
				return EvilUI.LoadSprite(sprite);
			}
		}
		
		[SynchFrom(Synch.LocaName.Title)]
		public EntryP<ResearchLevel> Title { get; set; }
		
		[SynchFrom(Synch.LocaName.Description)]
		public Entry Description { get; set; }
		
		[SynchFrom]
		private GameObject caster;
		public GameObject Caster
		{
			get
			{
				return caster;
			}
		}
		
		public string GetLoca (string param)
		{
			switch (param)
			{
				case "Title":
					return LocaManager.Get<ResearchLevel>(Title, gameObject);
				case "Description":
					return LocaManager.Get(Description);
			}
			// Any key other than Title or Description yields null.
			return null;
		}
	}
}
