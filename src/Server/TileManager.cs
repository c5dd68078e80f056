using System;
using System.Collections.Generic;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
	/// <summary>
	/// The tile field of one region (the flags the editor saved as Base64Flags) with its cloaked
	/// view, wall damage while digging and the loot dug out of gold. Every change of the field
	/// reaches the clients and the static events, whoever made it.
	/// </summary>
	[EvilRequireComponent(typeof(Region))]
	public class TileManager : IComponent, IComponentCreationCallback, IComponentPriorized, IComponentSaveCallback, IValidatableObject
	{
		public delegate void TileDiggedStatusChangedFn(Tile tile, bool digged);
		public delegate void TileDiscoveredStatusChangedFn(Tile tile, bool discovered);

		[Persist, Hidden]
		private string base64Flags;

		[Persist, Synch, Hidden]
		private List<SubTileImprovementData> wallUpgrades = new List<SubTileImprovementData>();

		/// <summary>
		/// Damage dealt to partly dug tiles.
		/// </summary>
		[Persist, Hidden]
		private Dictionary<Tile, float> tileDamage = new Dictionary<Tile, float>(TileComparer.Default);

		[Persist, Hidden, AllowNull]
		private Entity lastDigger;

		/// <summary>
		/// The field's flag bytes, shared with the field itself.
		/// </summary>
		[Synch, NonSerialized]
		private byte[] tileFieldFlags;

		[NonSerialized]
		private TileFieldAccess tileField;
		[NonSerialized]
		private TileFieldAccess cloakedTileField;
		[NonSerialized]
		private Tile digFillTile = Tile.Invalid;

		public Entity Entity { get; private set; }

		public ComponentCreationPriority ConstructionPriority
		{
			get { return ComponentCreationPriority.TileManager; }
		}

		public static EventRegistrar<TileDiggedStatusChangedFn, Tile, bool> TileDiggedStatusChanged
		{
			get { return new EventRegistrar<TileDiggedStatusChangedFn, Tile, bool>(null, "TileDiggedStatusChanged"); }
		}

		public static EventRegistrar<TileDiscoveredStatusChangedFn, Tile, bool> TileDiscoveredStatusChanged
		{
			get { return new EventRegistrar<TileDiscoveredStatusChangedFn, Tile, bool>(null, "TileDiscoveredStatusChanged"); }
		}

		public static EventRegistrar<TileDiscoveredStatusChangedFn, Tile, bool> CloakedTileDiscoveredStatusChanged
		{
			get { return new EventRegistrar<TileDiscoveredStatusChangedFn, Tile, bool>(null, "CloakedTileDiscoveredStatusChanged"); }
		}

		public TileFieldAccess TileField
		{
			get
			{
				if (tileField == null)
					CreateTileField();
				return tileField;
			}
		}

		/// <summary>
		/// The field as the owner sees it through the fog of war.
		/// </summary>
		public TileFieldAccess CloakedTileField
		{
			get
			{
				if (tileField == null)
					CreateTileField();
				return cloakedTileField;
			}
		}

		/// <summary>
		/// The unit that last damaged or destroyed a tile here.
		/// </summary>
		public Entity LastDigger
		{
			get { return lastDigger; }
		}

		public void OnEndCreate(bool isNewCreated)
		{
			if (tileField == null)
				CreateTileField();
		}

		void CreateTileField()
		{
			Region region = Entity.Cmp<Region>();
			byte[] flags = string.IsNullOrEmpty(base64Flags) ? null : Convert.FromBase64String(base64Flags);
			var data = new AsyncTileFieldData(region.Position.X, region.Position.Z, region.Size.X, region.Size.Z, ref flags);
			tileFieldFlags = flags;
			tileField = new TileFieldAccess(data);
			cloakedTileField = new SeltaliaAsync.Evil.CloakedTileField(data);
			foreach (var impr in wallUpgrades)
				data.UpgradeWall(Tile.Uncompress(impr.tile), Tile.Uncompress(impr.wallTile), impr.wallTier);

			data.onTileDigged += OnTileDigged;
			data.onTileFilled += OnTileFilled;
			data.onTileDiscoveredChanged += OnTileDiscoveredChanged;
			data.onTileWalltypeChanged += OnTileWalltypeChanged;
			data.onTileVisualizationChanged += OnTileVisualizationChanged;
		}

		void OnTileDigged(object sender, AsyncTileFieldData.TileEventArgs e)
		{
			OnTileDigFill(e.tile, true);
		}

		void OnTileFilled(object sender, AsyncTileFieldData.TileEventArgs e)
		{
			OnTileDigFill(e.tile, false);
		}

		void OnTileDigFill(Tile tile, bool digged)
		{
			tileDamage.Remove(tile);
			digFillTile = tile;
			RTileManagerClient.TileDigged(this, tile, digged);
			TileDiggedStatusChanged.Raise(tile, digged);
		}

		void OnTileWalltypeChanged(object sender, AsyncTileFieldData.TileEventArgs e)
		{
			// A dig or fill was already sent as such.
			if (e.tile == digFillTile)
			{
				digFillTile = Tile.Invalid;
				return;
			}
			RTileManagerClient.TileWallTypeChanged(this, e.tile, tileField.GetWallType(e.tile));
		}

		void OnTileDiscoveredChanged(object sender, AsyncTileFieldData.TileEventArgs e)
		{
			bool discovered = tileField.GetDiscovered(e.tile);
			RTileManagerClient.TileDiscoveredChanged(this, e.tile, discovered);
			TileDiscoveredStatusChanged.Raise(e.tile, discovered);
			CloakedTileDiscoveredStatusChanged.Raise(e.tile, discovered);
		}

		void OnTileVisualizationChanged(object sender, AsyncTileFieldData.TileEventArgs e)
		{
			RTileManagerClient.TileVisualizationChanged(this, e.tile, tileField.GetTileSetIndex(e.tile));
		}

		/// <summary>
		/// Upgrades the wall side of wallTile that faces floorTile; with synchToClients it is also
		/// remembered for clients that join later and sent to the present ones.
		/// </summary>
		public void UpgradeWall(Tile floorTile, Tile wallTile, WallTier tier, bool synchToClients)
		{
			TileField.UpgradeWall(floorTile, wallTile, tier);
			if (!synchToClients)
				return;
			wallUpgrades.Add(new SubTileImprovementData { tile = floorTile.compressed, wallTile = wallTile.compressed, wallTier = tier });
			SubTileImprovementData.RemoveRedundantEntries(wallUpgrades);
			Dirty_TileManager.WallUpgrades(this, wallUpgrades);
			RTileManagerClient.TileUpgradeWall(this, floorTile, wallTile, tier);
		}

		static bool IsRichGold(WallType type)
		{
			return type == WallType.RichGold || type == WallType.RichGoldA || type == WallType.RichGoldB;
		}

		float GetHealth(Tile tile, WallType type)
		{
			if (IsRichGold(type))
				return Constants.Instance.WallRichGoldAmount;
			for (int quarter = 0; quarter < 4; quarter++)
			{
				if (tileField.internalData.GetTier(new SubTile(tile, quarter)) > WallTier.Raw)
					return Constants.Instance.WallReinforcedHealth;
			}
			return Constants.Instance.WallHealth;
		}

		/// <summary>
		/// The gold a tile still holds: all of it for rich gold, the fixed amount for gold that comes
		/// out at once, else none.
		/// </summary>
		float GetGoldLeft(Tile tile, WallType type)
		{
			float damage;
			tileDamage.TryGetValue(tile, out damage);
			if (IsRichGold(type))
				return Math.Max(0f, Constants.Instance.WallRichGoldAmount - damage);
			if (type == WallType.Gold || type == WallType.GoldWall)
				return Constants.Instance.WallGoldAmount;
			return 0f;
		}

		/// <summary>
		/// Deals digging damage to a wall tile and digs it out once its health is gone. Returns the
		/// gold the digger gained: rich gold pays per damage, plain gold all at once when dug.
		/// </summary>
		public float DamageTile(Entity digger, Tile tile, float damage)
		{
			TileFieldAccess tf = TileField;
			if (!tf.IsInTileField(tile) || tf.IsDigged(tile) || tf.IsGranite(tile))
				return 0f;

			lastDigger = digger;
			WallType type = tf.GetWallType(tile);
			bool richGold = IsRichGold(type);
			if (richGold)
				damage *= Constants.Instance.RichGoldAndDiamondDamageFactor;

			float health = GetHealth(tile, type);
			float done;
			tileDamage.TryGetValue(tile, out done);
			float goldBefore = GetGoldLeft(tile, type);
			done = Math.Min(health, done + damage);
			tileDamage[tile] = done;

			if (done < health)
			{
				if (!richGold)
					return 0f;
				float goldLeft = GetGoldLeft(tile, type);
				RTileManagerClient.GoldTileDamaged(this, tile, goldLeft);
				return goldBefore - goldLeft;
			}

			tf.SetDigged(tile, true);
			return goldBefore;
		}

		/// <summary>
		/// Digs the tile out at once. Gold still in it lies there as loot of the digger's owner, or of
		/// this region's owner when no digger is given.
		/// </summary>
		public void DestroyTileAndCreateLoot(Entity digger, Tile tile)
		{
			TileFieldAccess tf = TileField;
			if (!tf.IsInTileField(tile) || tf.IsDigged(tile))
				return;

			if (digger != null)
				lastDigger = digger;
			float gold = GetGoldLeft(tile, tf.GetWallType(tile));
			tf.SetDigged(tile, true);

			OwnerEn owner = digger != null ? digger.Owner : Entity.Owner;
			if (gold > 0f && owner != OwnerEn.Invalid)
			{
				TreasureManager treasure = ManagerComponentHelper.GetInstance<TreasureManager>(owner, false);
				if (treasure != null)
					treasure.CreateLoot(gold, tile.Center);
			}
		}

		void IComponentSaveCallback.OnBeforeSave()
		{
			if (tileFieldFlags != null)
				base64Flags = Convert.ToBase64String(tileFieldFlags);
		}

		void IComponentSaveCallback.OnAfterSaveOrLoad(bool isAfterSave)
		{
		}
	}
}
