using System;
using Seltalia.Evil;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// The client's tunable constants, set in the scene on one object: colours, per-faction assets
	/// and the layers the client puts objects on.
	/// </summary>
	public class ConstantsClient : MonoBehaviour
	{
		/// <summary>The layers of the client's objects; the value is the layer number.</summary>
		public enum Layers
		{
			Default = 0,
			IgnoreRaycast = 2,
			Floor = 8,
			WalkHeight = 9,
			Selectable = 10,
			SelectableBig = 11,
			ClickSelection = 12,
			DirectPick = 13,
			DetailCollision = 14,
			DeferredTerrain = 15,
			DeferredTerrain_Floor = 16,
			PostEffect = 18,
			FogOfWarUncover = 19,
			Dragged = 20,
			SimulatedPhysics = 21,
			FoggyBloomObject = 22,
			DungeonWall = 23,
			FogOfWar = 24,
		}

		/// <summary>The assets of one faction.</summary>
		[Serializable]
		public class FactionAssets
		{
			public PlayerFaction faction;
			public Color[] playerColors = new Color[4];
			public Sprite icon;
			public GameObject portalInside;
			public GameObject portalOutside;
			public GameObject flagPole;
			public TileSet minimumTileSet;
			public TileSet graniteTileSet;
			public RoomName[] roomNames;
		}

		/// <summary>The name a faction gives a room template.</summary>
		[Serializable]
		public struct RoomName
		{
			public string room;
			public LocaSerializable name;
		}

		public static ConstantsClient Instance { get; private set; }

		public Color ColorDamageOwn = Color.red;
		public Color ColorDamageEnemy = Color.white;
		public Color ColorShieldDamage = Color.cyan;
		public Color ColorRedError = Color.red;

		public Color RimColorDungeon;
		public float RimPowerDungeon = 2f;
		public Color RimColorOutsideGood;
		public float RimPowerOutsideGood = 2f;
		public Color RimColorOutsideEvil;
		public float RimPowerOutsideEvil = 2f;
		/// <summary>Seconds a rim colour change takes.</summary>
		public float RimColorFadeDuration = 1f;

		public float FortifiedWallBonusRaw;
		public int WallGoldAmount;
		public int WallRichGoldAmount;
		public int EvilHandMaxCarry = 8;

		public Texture2D[] flagTextures = new Texture2D[0];

		public FactionAssets[] factions = new FactionAssets[0];

		void OnEnable()
		{
			Instance = this;
		}

		void OnDisable()
		{
			if (Instance == this)
				Instance = null;
		}

		FactionAssets Get(PlayerFaction faction)
		{
			return Array.Find(factions, f => f.faction == faction);
		}

		public static Color[] GetPlayerColors(PlayerFaction faction)
		{
			var assets = Instance == null ? null : Instance.Get(faction);
			return assets == null ? new Color[0] : assets.playerColors;
		}

		/// <summary>The colour with this index of the faction's colours; white if there is none.</summary>
		public static Color GetPlayerColor(PlayerFaction faction, int index)
		{
			var colors = GetPlayerColors(faction);
			return index >= 0 && index < colors.Length ? colors[index] : Color.white;
		}

		public static Sprite GetFactionIcon(PlayerFaction faction)
		{
			var assets = Instance == null ? null : Instance.Get(faction);
			return assets == null ? null : assets.icon;
		}

		public GameObject GetPortalVisual(PlayerFaction faction, bool inside)
		{
			var assets = Get(faction);
			return assets == null ? null : inside ? assets.portalInside : assets.portalOutside;
		}

		public GameObject GetFlagPole(PlayerFaction faction)
		{
			var assets = Get(faction);
			return assets == null ? null : assets.flagPole;
		}

		public TileSet GetMinimumTileSet(PlayerFaction faction)
		{
			var assets = Get(faction);
			return assets == null ? null : assets.minimumTileSet;
		}

		public TileSet GetGraniteTileSet(PlayerFaction faction)
		{
			var assets = Get(faction);
			return assets == null ? null : assets.graniteTileSet;
		}

		/// <summary>What the faction calls the room; the room's own name if the faction names it no other way.</summary>
		public Loca.Entry GetRoomName(PlayerFaction faction, string room)
		{
			var assets = Get(faction);
			if (assets != null && assets.roomNames != null)
				foreach (var name in assets.roomNames)
					if (name.room == room && name.name != null)
						return new Loca.Entry { id = name.name.id };
			return new Loca.Entry { id = room };
		}
	}

	public static class ConstantsExtensions
	{
		/// <summary>True for the layers the picking of selectables hits.</summary>
		public static bool IsSelectable(this ConstantsClient.Layers layer)
		{
			return layer == ConstantsClient.Layers.Selectable || layer == ConstantsClient.Layers.SelectableBig || layer == ConstantsClient.Layers.ClickSelection;
		}

		/// <summary>The layer mask that holds only this layer.</summary>
		public static int Mask(this ConstantsClient.Layers layer)
		{
			return 1 << (int)layer;
		}

		public static void SetLayer(this GameObject go, ConstantsClient.Layers layer)
		{
			go.layer = (int)layer;
		}

		public static void SetLayerRecursive(this GameObject go, ConstantsClient.Layers layer)
		{
			SetLayerRecursive(go, (int)layer);
		}

		/// <summary>Puts the object and all its children on the layer.</summary>
		public static void SetLayerRecursive(this GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform child in go.transform)
				SetLayerRecursive(child.gameObject, layer);
		}
	}
}
