/*
 * Holds UI lookup data set in the inspector and exposes it through a static Instance that exists
 * only while the component is enabled. Aspect sprites, voice portraits and names, and id-keyed
 * sprites are read directly. The sprite dictionary is rebuilt from the serialized list after each
 * deserialization. GetTextMeshProReplacement turns an input axis name into the TextMeshPro markup
 * of the matching hotkey icon for the active input platform, and falls back to the name in
 * brackets.
 */
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
	public class EvilUIConstants : EvilBehaviour, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Set on enable and cleared on disable, so static callers must handle null.
		/// </summary>
		public static EvilUIConstants Instance { get; private set; }

		[EnumCollection(typeof(Shared.Aspect))]
		public SpriteCollection aspectSprites;
		
		[SerializeField]
		private Sprite[] portraitSprites;
		[SerializeField]
		private LocaSerializable[] portraitNames;

		
		[System.Serializable]
		public struct HotkeySpriteMapping
		{
			public string           description;
			public KeyCode          positive;
			public KeyCode          negative;
			public bool             invert;
			public TeamUtility.IO.InputType type;
			public int              axis;
			
			public string           textMeshPro;
			public Sprite           sprite;
			
			public bool             IsSameMapping( TeamUtility.IO.AxisConfiguration config )
			{
				return (positive == config.positive &&
						negative == config.negative &&
						type == config.type &&
						invert == config.invert &&
						axis == config.axis);
			}
		}
		
		public enum HotkeySpriteMappingPlatformEn
		{
			KeyboardAndMouse,
			Windows_Gamepad,
			PS4_Gamepad,
		}
		
		[System.Serializable]
		public struct HotkeySpriteMappingPlatformConfiguration
		{
			public HotkeySpriteMapping[] mapping;
		}
		
		[System.Serializable]
		public struct HotkeySpriteMappingPlatformConfigurationCollection
		{
			public HotkeySpriteMappingPlatformConfiguration[] Values;
		}
		
		/// <summary>
		/// Indexed by the integer value of HotkeySpriteMappingPlatformEn, so the entries must
		/// follow the enum's order.
		/// </summary>
		[EnumCollection( typeof( HotkeySpriteMappingPlatformEn ) )]
		[SerializeField]
		public HotkeySpriteMappingPlatformConfigurationCollection hotkeySpriteMapping;

		[System.Serializable]
		public struct SpriteEntry
		{
			public string id;
			public Sprite sprite;
		}
		[SerializeField]
		private SpriteEntry[] spriteList;
		/// <summary>
		/// Runtime lookup built from spriteList. Unity does not serialize a Dictionary, so
		/// OnAfterDeserialize fills it.
		/// </summary>
		private Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

		[System.Serializable]
		public struct SpriteCollection
		{
			public Sprite[] Values;
		}

		protected override void OnEvilEnable()
		{
			Instance = this;
			LocaManager.Reload();
		}

		protected override void OnEvilDisable()
		{
			Instance = null;
		}

		public Sprite GetVoicePortrait( Shared.Loca.Entry loca )
		{
			int? voice = LocaManager.GetVoice( loca );
			// Returns null when the entry has no voice or its index lies past the end of the
			// portrait array.
			if( voice != null && voice.Value < portraitSprites.Length )
				return portraitSprites[voice.Value];
			return null;
		}
		
		public LocaSerializable GetVoiceName( Shared.Loca.Entry loca )
		{
			int? voice = LocaManager.GetVoice( loca );
			if( voice != null && voice.Value < portraitNames.Length )
				return portraitNames[voice.Value];
			return null;
		}

		public void OnAfterDeserialize()
		{
			// Rebuilt from scratch so entries removed from the list disappear. Dictionary.Add
			// throws on a duplicate or null id.
			sprites = new Dictionary<string, Sprite>();
			if( spriteList != null )
			{
				for( int i = 0; i < spriteList.Length; i++ )
				{
					sprites.Add( spriteList[i].id, spriteList[i].sprite );
				}
			}
		}

		public void OnBeforeSerialize()
		{

		}

		public Sprite LoadSprite( string id )
		{
			// Null or empty ids return null before the lookup, which would throw on a null key.
			if( string.IsNullOrEmpty( id ) )
				return null;
			
			Sprite sprite;
			return sprites.TryGetValue( id, out sprite ) ? sprite : null;
		}
		
		public static string GetTextMeshProReplacement( string hotkeyId )
		{
			if( Instance != null && TeamUtility.IO.InputManager.Instance != null )
			{
				// Keyboard and mouse is used unless a joystick is active, in which case the
				// Windows_Gamepad configuration is used.
				HotkeySpriteMappingPlatformEn platform = HotkeySpriteMappingPlatformEn.KeyboardAndMouse;

				if( EvilInputManager.Joystick )
				{
					platform = HotkeySpriteMappingPlatformEn.Windows_Gamepad;
				}

				string platformConfigName = platform.ToString();
				// The input configuration is found by name, so its name must equal the enum
				// value's text, for example KeyboardAndMouse.
				List<TeamUtility.IO.AxisConfiguration> axisConfig = null;
				int idx = 0;
				for( ; idx < TeamUtility.IO.InputManager.Instance.inputConfigurations.Count; ++idx )
				{
					if( TeamUtility.IO.InputManager.Instance.inputConfigurations[idx].name == platformConfigName )
					{
						axisConfig = TeamUtility.IO.InputManager.Instance.inputConfigurations[idx].axes;
						break;
					}
				}

				TeamUtility.IO.AxisConfiguration matching = null;
				if( axisConfig != null )
				{
					for( int i = 0; i < axisConfig.Count; i++ )
					{
						if( axisConfig[i].name == hotkeyId )
						{
							matching = axisConfig[i];
							break;
						}
					}
				}

				// A mapping matches only when its keys, type, invert flag and axis all equal the
				// configured axis. The first match wins.
				if( matching != null )
				{
					HotkeySpriteMapping[] mapping = Instance.hotkeySpriteMapping.Values[(int)platform].mapping;
					for( int i = 0; i < mapping.Length; ++i )
					{
						if( mapping[i].IsSameMapping( matching ) )
						{
							return mapping[i].textMeshPro;
						}
					}
				}
			}

			// Reached when either instance is missing or no configuration, axis or mapping
			// matches. For hotkeyId Jump the result is [Jump].
			return "[" + hotkeyId + "]";
		}
	}
}
