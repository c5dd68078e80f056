/*
 * Builds a static catalogue of DLC entries and answers whether a DLC is owned and whether a scene
 * or faction may be used. Each Dlc adds itself to Dlcs from its constructor, so the static
 * readonly fields fill the list when the class is initialized. Ownership comes from config
 * overrides first, then from a stored flag. Scene and faction checks use the first DLC that lists
 * the map or faction. The component removes itself on Awake, so only its static members are used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Seltalia.Client;
using Seltalia.Shared;

namespace Seltalia.Internal.Client
{
	[ExecuteInEditMode]
	public class GlobalDlcManager : EvilBehaviour
	{
		public static event Action OnDlcListUpdated;
		/// <summary>
		/// Dlcs must stay declared above the Dlc fields: static initializers run in textual order,
		/// and each Dlc constructor adds to this list.
		/// </summary>
		public static readonly List<Dlc> Dlcs = new List<Dlc>();

		public static readonly Dlc MorningWood = new Dlc
		{
			Name              = "morningwood",
			SteamAppId        = 0,
			ImageLarge        = "dlc_morningwood_large",
			ImageSmall        = "dlc_morningwood_small",
			TitleLoca         = Loca.map_sand_morningwood_title,
			DescriptionLoca   = Loca.map_sand_morningwood_desc,
			
			Maps              = new[] { "sand_morningwood" }
		};
	
		public static readonly Dlc PixieVillage = new Dlc
		{
			Name              = "pixieville",
			SteamAppId        = 0,
			ImageLarge        = "dlc_pixievillage_large",
			ImageSmall        = "dlc_pixievillage_small",
			TitleLoca         = Loca.map_sand02_title,
			DescriptionLoca   = Loca.map_sand02_desc,

			FileName          = "Sand_02.dat",

			Maps              = new[] { "sand_02" },
		};

		public static readonly Dlc AChanceOfDragons = new Dlc
		{
			Name              = "achanceofdragons",
			IsPurchasable     = true,
			SteamAppId        = 0,
			AppStoreId        = "APP_STORE_ID_PLACEHOLDER",
			QuatetroDlcFamId   = 0,
			GogId             = "GOG_ID_PLACEHOLDER",
			ImageLarge        = "dlc_achanceofdragons_large",
			ImageSmall        = "dlc_achanceofdragons_small",
			TitleLoca         = Loca.ui_menu_dlc_achanceofdragons_title,
			DescriptionLoca   = Loca.ui_menu_dlc_achanceofdragons_desc,
                                
			FileName          = "AChanceOfDragons.dat",

			Maps              = new[] { "sand_drakes", "sand_vassals", "sand_dragon" },
		};

		public static readonly Dlc AGameOfWinter = new Dlc
		{
			Name              = "agameofwinter",
			IsPurchasable     = true,
			SteamAppId        = 0,
			AppStoreId        = "APP_STORE_ID_PLACEHOLDER",
			QuatetroDlcFamId   = 0,
			GogId             = "GOG_ID_PLACEHOLDER",
			ImageLarge        = "dlc_agameofwinter_large",
			ImageSmall        = "dlc_agameofwinter_small",
			TitleLoca         = Loca.ui_menu_dlc_agameofwinter_title,
			DescriptionLoca   = Loca.ui_menu_dlc_agameofwinter_desc,
                                
			FileName          = "AGameOfWinter.dat",
                                
			Maps              = new[] { "crystal", "fall", "resurrection", "hope", "salvation", "rise", "ritual", "destruction" },
			Factions          = new[] { PlayerFaction.Undead },
		};

		public static readonly Dlc ASongOfSandAndFire = new Dlc
		{
			Name              = "asongofsandandfire",
			IsPurchasable     = true,
			SteamAppId        = 0,
			AppStoreId        = "APP_STORE_ID_PLACEHOLDER",
			QuatetroDlcFamId   = 0,
			GogId             = "GOG_ID_PLACEHOLDER",
			ImageLarge        = "dlc_asongofsandandfire_large",
			ImageSmall        = "dlc_asongofsandandfire_small",
			TitleLoca         = Loca.ui_menu_dlc_asongofsandandfire_title,
			DescriptionLoca   = Loca.ui_menu_dlc_asongofsandandfire_desc,
                                
			FileName          = "ASongOfSandAndFire.dat",
                                
			Maps              = new[] { "sand_bridges", "sand_mountains", "sand_riders" },
		};

		public class Dlc
		{
			public string                Name;
			public bool                  IsPurchasable;
			public string                AppStoreId;
			public uint                  SteamAppId;
			public uint                  QuatetroDlcFamId;
			public string                GogId;

			public string FileName;
			public string ImageLarge;
			public string ImageSmall;

			internal Loca.Entry TitleLoca;
			internal Loca.Entry DescriptionLoca;
			private  bool       _isOwned;

			public string Price;
			internal string TitleOverride;
			internal string DescriptionOverride;

			public string[] Maps = new string[0];
			public PlayerFaction[] Factions = new PlayerFaction[0];

			/// <summary>
			/// Every Dlc built, here or elsewhere, is appended to Dlcs with no duplicate check.
			/// </summary>
			internal Dlc()
			{
				Dlcs.Add(this);
			}

			public string QuatetroStoreLink
			{
				get
				{
					// QuatetroDlcFamId is appended as a number, so an id of 0 still produces a
					// link ending in "dlcid=0".
					return "http://launcher.publisher.example/klx.php?dlcid=" + QuatetroDlcFamId;
				}
			}

			public string GogStoreLink
			{
				get
				{
					return "http://www.gog.com/game/" + GogId;
				}
			}

			public string Title
			{
				get
				{
					var s = LocaManager.Get(TitleLoca);
					// If the localized text is empty or "...", TitleOverride is returned instead,
					// and that can be null.
					return string.IsNullOrEmpty(s) || s == "..." ? TitleOverride : s;
				}
			}

			public string Description
			{
				get
				{
					var s = LocaManager.Get(DescriptionLoca);
					return string.IsNullOrEmpty(s) || s == "..." ? DescriptionOverride : s;
				}
			}

			public bool IsAvailable
			{
				get
				{
					// A purchasable DLC counts as available even when it is not owned, so
					// AChanceOfDragons is always available.
					return IsOwned || IsPurchasable;
				}
			}

			/// <summary>
			/// The disabled override wins over the enabled one. For example, with EnabledDlc "all"
			/// and DisabledDlc "pixieville", PixieVillage reads as not owned. The setter stores
			/// only the raw flag, so a read can differ from the last value written.
			/// </summary>
			public bool IsOwned
			{
				get
				{
					if (IsDisabledOverride())
					{
						return false;
					}

					if (IsEnabledOverride())
					{
						return true;
					}

					return _isOwned;
				}

				set
				{
					_isOwned = value;
				}
			}

			private bool IsEnabledOverride()
			{
				// "all" is compared exactly, so it is case-sensitive and not trimmed, unlike the
				// list entries below.
				if (Config.EnabledDlc == "all")
				{
					return true;
				}

				// The config string is split on commas, and each entry is trimmed and compared
				// case-insensitively. For example, " AGameOfWinter, x" matches the name
				// "agameofwinter".
				return (!string.IsNullOrEmpty(Name) &&
				        Config.EnabledDlc != null &&
				        Config.EnabledDlc.Split(',').Select(dlcName => dlcName.Trim().ToLowerInvariant()).Any(dlcName => dlcName == Name.ToLowerInvariant()));
			}

			private bool IsDisabledOverride()
			{
				return (!string.IsNullOrEmpty(Name) &&
				        Config.DisabledDlc != null &&
				        Config.DisabledDlc.Split(',').Select(dlcName => dlcName.Trim().ToLowerInvariant()).Any(dlcName => dlcName == Name.ToLowerInvariant()));
			}
		}

		protected override void EvilAwake()
		{
			base.EvilAwake();
			// With ExecuteInEditMode this also runs in the editor, so the component never stays
			// attached.
			DestroyImmediate(this);
		}

		internal static void FireDlcListUpdated()
		{
			// Checking for null skips raising the event when nothing has subscribed.
			if (OnDlcListUpdated != null)
			{
				OnDlcListUpdated();
			}
		}

		public static bool IsFactionAvailable(PlayerFaction faction)
		{
			// A faction that no DLC lists counts as available. Undead resolves to
			// AGameOfWinter.IsOwned.
			var dlc = Dlcs.Find(d => d.Factions.Contains(faction));
			if (dlc == null)
			{
				return true;
			}
			return dlc.IsOwned;
		}

		public static bool IsSceneAvailable(SceneInfo scene)
		{
			// The scene name is lowercased before it is compared with the map lists. For example,
			// "Sand_02" matches PixieVillage's "sand_02".
			var dlc = Dlcs.Find(d => d.Maps.Contains(scene.SceneName.ToLowerInvariant()));
			if (dlc == null)
			{
				return true;
			}
			return dlc.IsOwned;
		}
	}
}
