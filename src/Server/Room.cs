/*
 * Manages rooms as tile areas on a grid and keeps a static tile-to-room lookup that every Get call
 * reads. Build requests pass through CreateOrAdd, which filters the tiles, groups them into
 * connected patches and charges gold for each patch. Each patch then becomes a new room, or
 * extends and merges same-template rooms next to it. Removal clears tiles one at a time, refunds
 * gold and then runs a flood fill to split rooms that fell apart. A room keeps the lookup current
 * from OnEndCreate, OnTileAreaChanged and Dispose, and recomputes its wall efficiency whenever its
 * tiles, owner or digging state change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [RequireValidOwner]
    [AutoAddComponent(typeof(Location))]
    [AutoAddComponent(typeof(TileArea))]
    [RequireHumanOrNeutralOwnerInScene]
    public class Room : IDisposable, IComponent, IComponentCreationCallback, IComponentPriorized, IComponentEntityPriorized, IRoomGimmickBuildCallback, IValidatableObject
    {
        public delegate void RoomTileFn(Room room, SeltaliaAsync.Evil.Tile[] tiles);
        public Entity Entity { get; private set; }

        /// <summary>
        /// Shared by all rooms: each tile maps to the room whose area holds it. Entries are written
        /// in OnEndCreate, added or dropped in OnTileAreaChanged, and dropped in Dispose.
        /// </summary>
        private static Dictionary<SeltaliaAsync.Evil.Tile, Room> tile2Room = new Dictionary<SeltaliaAsync.Evil.Tile, Room>(SeltaliaAsync.Evil.TileComparer.Default);

        /// <summary>
        /// When false, RemoveSingleTile quietly leaves this room's tiles in place.
        /// </summary>
        [Persist]
        [ConstantAttribute]
        private bool canBeRemoved = true;
        [Synch]
        [Description("Gold cost to build one tile of this room.")]
        [Persist]
        public float GoldCostPerTile;

        [NonSerialized]
        private float wallEfficiencyFactor = 1f;

        [Persist]
        [Hidden]
        private float perkEfficiencyFactor = 1f;

        [Hidden]
        [Persist]
        private List<Entity> roomBuffs = new List<Entity>();

        //How well surrounded is this room?
        [Synch]
        public float EfficiencyFactor { get { return WallEfficiencyFactor * PerkEfficiencyFactor; } }
        /// <summary>
        /// Each set pushes the combined EfficiencyFactor through Dirty_Room, so setting either
        /// factor refreshes the product.
        /// </summary>
        private float WallEfficiencyFactor
        {
            get { return wallEfficiencyFactor; }
            set
            {
                wallEfficiencyFactor = value;
                Dirty_Room.EfficiencyFactor(this, EfficiencyFactor);
            }
        }
        //How well equipped is this room?
        [Buffable()]
        [Multiplicative()]
        public float PerkEfficiencyFactor
        {
            get { return perkEfficiencyFactor; }
            set
            {
                perkEfficiencyFactor = value;
                Dirty_Room.EfficiencyFactor(this, EfficiencyFactor);
            }
        }

        /// <summary>
        /// Each access builds a new registrar bound to the event name; Raise is called on these in
        /// SplitRoom and DoCreateOrAdd.
        /// </summary>
        public static EventRegistrar<RoomTileFn, Room, SeltaliaAsync.Evil.Tile[]> OnRoomCreated { get { return new EventRegistrar<RoomTileFn, Room, SeltaliaAsync.Evil.Tile[]>(null, "OnRoomCreated"); } }
        public static EventRegistrar<RoomTileFn, Room, SeltaliaAsync.Evil.Tile[]> OnRoomExtended { get { return new EventRegistrar<RoomTileFn, Room, SeltaliaAsync.Evil.Tile[]>(null, "OnRoomExtended"); } }
        public static EventRegistrar<RoomTileFn, Room, SeltaliaAsync.Evil.Tile[]> OnRoomBuilt { get { return new EventRegistrar<RoomTileFn, Room, SeltaliaAsync.Evil.Tile[]>(null, "OnRoomBuilt"); } }

        [RPCTarget()]
        public static void RemoveRoom(Player sendingPlayer, List<SeltaliaAsync.Evil.Tile> tiles)
        {
            Remove(sendingPlayer.Owner, tiles);
        }

        /// <summary>
        /// Removes the tiles one by one, then flood-fills a room again only if the removal changed
        /// it. hasChanged turns true once a room becomes invalid, or once a room that is still
        /// valid has a tile count different from before. While nothing has changed, originalCount
        /// holds the room's size before each single removal. For example, a 6-tile room that loses
        /// a tile goes to 5, which sets hasChanged. A tile whose removal was refused leaves the
        /// count equal, and that alone triggers no split test.
        /// </summary>
        public static void Remove(OwnerEn owner, List<SeltaliaAsync.Evil.Tile> tiles)
        {
            FillManager.GetInstance(owner, false)?.SetMarkFilled(tiles, false);
            var originalRooms = new List<Room>();
            var hasChanged = false;
            foreach (var tile in tiles)
            {
                var room = Get(tile);
                var isValid = room.IsValid();
                var originalCount = (!hasChanged && isValid) ? room.Entity.Area.Count : 0;
                if (isValid)
                    originalRooms.AddUniqueRef(room);

                RemoveSingleTile(owner, tile);

                var isValidAfterRemove = room.IsValid();

                if (!hasChanged && isValid && !isValidAfterRemove)
                    hasChanged = true;
                if (!hasChanged && isValidAfterRemove && originalCount != room.Entity.Area.Count)
                    hasChanged = true;
            }

            if (hasChanged)
                foreach (var originalRoom in originalRooms)
                    if (originalRoom.IsValid())
                        originalRoom.TestRoomSplit();
        }

        /// <summary>
        /// Each pass takes one connected patch from the remaining tiles. A patch moves to a new
        /// room only while tiles are still left after it, so the last patch stays in this room. A
        /// room that is still connected therefore finds one patch and splits nothing.
        /// </summary>
        private void TestRoomSplit()
        {
            //Move one by one through all tiles testing for adjacent tiles. Every time an entire room has 
            //been allocated (= no more accessible tiles without switching rooms), split it off. In the 
            //end we might have several new rooms, parenting all sub-entities.

            var remainder = new HashSet<SeltaliaAsync.Evil.Tile>(Entity.Area.Tiles, SeltaliaAsync.Evil.TileComparer.Default);
            while (remainder.Count > 0)
            {
                var newRoom = new List<SeltaliaAsync.Evil.Tile>();
                RemoveAdjacent(remainder, remainder.First(), newRoom);
                if (remainder.Count > 0)
                {
                    SplitRoom(newRoom);
                }
            }
        }

        /// <summary>
        /// Recursive four-way flood fill: moves every tile reachable from tile through the set into
        /// list, in depth-first order. A tile not in the set, or one already taken, ends that
        /// branch, which stops revisits.
        /// </summary>
        private static void RemoveAdjacent(HashSet<SeltaliaAsync.Evil.Tile> tiles, SeltaliaAsync.Evil.Tile tile, List<SeltaliaAsync.Evil.Tile> list)
        {
            if (!tiles.Remove(tile))
                return;
            list.Add(tile);
            RemoveAdjacent(tiles, tile.North, list);
            RemoveAdjacent(tiles, tile.East, list);
            RemoveAdjacent(tiles, tile.South, list);
            RemoveAdjacent(tiles, tile.West, list);
        }
        /// <summary>
        /// The merger components must split their data off first, while the tiles still belong to
        /// this area. After that the tiles are taken from this area and handed to a new room of the
        /// same template and owner.
        /// </summary>
        private void SplitRoom(List<SeltaliaAsync.Evil.Tile> tiles)
        {
            var ourArea = this.Entity.Area;

            //Merge Components split off
            foreach (var merger in this.Entity.CmpList<IRoomMerger>())
                merger.SplitAreaOff(tiles);

            //Take Away ourselves
            foreach (var tile in tiles)
                ourArea.RemoveTile(tile);

            var newRoom = Create(this.Entity.Owner, this.Entity.TemplateNonScene, tiles);

            var tilesArray = tiles.ToArray();
            OnRoomCreated.Raise(newRoom, tilesArray);
            OnRoomBuilt.Raise(newRoom, tilesArray);
        }

        [RPCTarget()]
        public static void RemoveGimmick(Player sendingPlayer, SeltaliaAsync.Evil.Tile tile)
        {
            TryRemoveGimmick(sendingPlayer.Owner, tile, false);
        }

        /// <summary>
        /// Gimmicks on the tile are removed even when the room itself is refused. Tiles owned by
        /// someone else only raise a popup.
        /// </summary>
        private static void RemoveSingleTile(OwnerEn owner, SeltaliaAsync.Evil.Tile tile)
        {
            TryRemoveGimmick(owner, tile, false);

            var room = Get(tile);
            if (room == null) return;

            if (room.Entity.Owner != owner)
            {
                RPopup.Add(owner, Loca.builderror_room_not_owned);
                return;
            }

            if (!room.canBeRemoved) return;

            room.Entity.Area.RemoveTile(tile);

            // Refund is a percent of the per-tile cost: with Refund 50 and GoldCostPerTile 100, 50
            // gold is dropped as loot at the tile centre. Only human owners get it.
            if (Constants.Instance.Refund > 0 && room.GoldCostPerTile > 0 && owner.IsHuman())
            {
                RBuildRoomMode.RPlayRoomBuildEffectOneTile(tile);

                var refund = Constants.Instance.Refund / 100f * room.GoldCostPerTile;
                room.Entity.GetManager<TreasureManager>().AddOrCreateLootGlobal(refund, tile.Center);
                RPopup.FloatingNumberAt(tile.Center, refund, FloatingNumber.Gold);
            }

            // A room left with no tiles is destroyed; Dispose then clears its buffs and lookup
            // entries.
            if (!room.Entity.Area.Tiles.Any())
                World.Destroy(room);
        }


        /// <summary>
        /// A default owner selects the gimmicks of all owners. With onlyWall, only gimmicks that
        /// need a corridor count, and a tile that is still a corridor spares them.
        /// </summary>
        public static void TryRemoveGimmick(OwnerEn owner, SeltaliaAsync.Evil.Tile tile, bool onlyWall)
        {
            IEnumerable<Gimmick> gimmicks = (owner != default(OwnerEn)) ? World.CmpList<Gimmick>(owner) : World.CmpList<Gimmick>();

            // Iterates a copied array so gimmicks destroyed in the loop don't alter the sequence
            // being walked.
            foreach (var gimmick in gimmicks.ToArray())
            {
                if (onlyWall && !gimmick.needsCorridor)
                    continue;
                if (onlyWall && gimmick.needsCorridor && TileExtensionsServer.IsCorridor(tile))
                    continue;

                // Gimmicks without a size requirement match by their location tile alone; sized
                // ones match when their bounds touch the tile.
                var dim = gimmick.Entity.Cmp<GimmickDimensionRequirement>();
                if (dim == null)
                {
                    if (gimmick.Entity.Location.Tile != tile)
                        continue;
                }
                else
                {
                    var field = TileExtensionsServer.GetTileField(tile);
                    if (field == null)
                        continue;

                    var bounds = dim.GetBounds();

                    if (!bounds.GetAllTouchedTiles(field.internalData).EvilContains(tile))
                        continue;
                }

                gimmick.RefundAndDestroy();
            }
        }
                
        /// <summary>
        /// Uses the template's default per-tile cost, not an instance value, and charges only tiles
        /// no room holds yet. At 100 per tile, 5 tiles of which 2 already have rooms cost 300. A
        /// cost of 0 returns 0 at once.
        /// </summary>
        private static float CalculateBuildCosts(EntityTemplate template, List<SeltaliaAsync.Evil.Tile> tiles)
        {
            //Evil's cost calculation
            var singleCost = ComponentUtilsServer.GetDefaultValue<float>(template.Cmp<Room>(), nameof(Room.GoldCostPerTile));
            if (singleCost == 0f)
                return 0f;

            return singleCost * tiles.Count(t => Get(t) == null);
        }

        [RPCTarget]
        public static void CreateOrAdd(Player sendingPlayer, string templateName, List<SeltaliaAsync.Evil.Tile> tiles)
        {
            // Mutates the caller's list: it is filtered, then reused to hold each group. Each
            // connected group is built as its own room, and the first group that returns an error
            // shows a popup and stops the rest, so earlier groups stay built and paid.
            FillManager.GetInstance(sendingPlayer.Owner, false)?.SetMarkFilled(tiles, false);

            EntityTemplate template = EntityFactory.Instance.GetEntityTemplate(templateName);

            //remove forbidden tiles
            tiles.RemoveAll(t => !t.IsDigged() || Get(t) != null || TileBlocked(t, template));
            if (tiles.Count == 0)
            {
                RPopup.Add(sendingPlayer, Loca.builderror_room_forbidden);
                return;
            }

            //remove tiles that are blocked by other gimmicks
            RemovePositionsBlockedByOtherGimmicks(sendingPlayer.Owner, tiles);
            if (tiles.Count == 0)
            {
                RPopup.Add(sendingPlayer, Loca.builderror_position_blocked);
                return;
            }


            //find the first (continuous, no gap) group of positions.
            var nextTiles = new HashSet<SeltaliaAsync.Evil.Tile>(tiles, SeltaliaAsync.Evil.TileComparer.Default);
            while (nextTiles.Count > 0)
            {
                tiles.Clear(); //we reuse the tiles list to hold the next group of tiles
                RemoveAdjacent(nextTiles, nextTiles.EvilFirst(), tiles);
                if (tiles.Count > 0)
                {
                    var error = CreateSingleRoom(sendingPlayer, tiles, template);
                    if (error.Valid)
                    {
                        RPopup.Add(sendingPlayer.Owner, error);
                        return;
                    }
                }
            }
            

        }

        /// <summary>
        /// When gold runs short, the list is cut to as many tiles as the treasury covers, and the
        /// check runs again. With 250 gold at 100 per tile, tilesCount is 2, so the first 2 tiles
        /// are kept. Because the group was filled in depth-first order, each kept tile was reached
        /// from an earlier one, so the cut group is still connected. If the second check fails as
        /// well, its error is returned.
        /// </summary>
        private static LocaContext CreateSingleRoom(Player sendingPlayer, List<SeltaliaAsync.Evil.Tile> tiles, EntityTemplate template)
        {
            float totalCost = 0f;
            bool notEnoughGold = false;
            var error = CanBuildRoom(sendingPlayer.Owner, template, tiles, out totalCost, out notEnoughGold);

            //if we error out because of missing gold, we try to create a smaller room with the amount of gold 
            //we actually have... substract. don't block the player entirely. #SP0417
            if (notEnoughGold)
            {
                float GoldCostPerTile = ComponentUtilsServer.GetDefaultValue<float>(template.Cmp<Room>(), nameof(Room.GoldCostPerTile));
                if (GoldCostPerTile > 0)
                {
                    var manager = CurrencyManager<TreasureManager, Treasury>.GetInstance(sendingPlayer.Owner);
                    var tilesCount = (int)(manager.Current / GoldCostPerTile);
                    if (tilesCount > 0)
                    {
                        tiles.RemoveRange(tilesCount, tiles.Count - tilesCount);
                        error = CanBuildRoom(sendingPlayer.Owner, template, tiles, out totalCost, out notEnoughGold);
                    }
                }
            }

            if (error.IsNull)
            {
                var room = DoCreateOrAdd(sendingPlayer.Owner, template, tiles);
                // Shows the paid amount as a negative floating number at the centre of the
                // resulting room, which may be an extended neighbour.
                RPopup.FloatingNumberAt(room.Entity.Area.Center, -totalCost, FloatingNumber.Gold);
            }
            return error;
        }

        /// <summary>
        /// On success, TryPay has already charged goldCost. notEnoughGold tells the caller that
        /// only the payment failed, so a smaller attempt can follow.
        /// </summary>
        private static LocaContext CanBuildRoom(OwnerEn owner, EntityTemplate template, List<SeltaliaAsync.Evil.Tile> tiles, out float goldCost, out bool notEnoughGold)
        {
            goldCost = 0f;
            notEnoughGold = false;

            if (template == null)
            {
                LoggingBase<IComponent>.Fail("Room.Create can not be called without a template. Use Room.Remove to clear rooms.");
                return Loca.internal_error;
            }

            if (tiles.Count == 0) //This is not lethal, so we can just exit with a hint
            {
                return Loca.builderror_room_forbidden;
            }

            goldCost = CalculateBuildCosts(template, tiles);
            if ((goldCost > 0) && (!CurrencyManager<TreasureManager, Treasury>.GetInstance(owner).TryPay(goldCost)))
            {
                notEnoughGold = true;
                return Loca.not_enough_gold;
            }

            return LocaContext.Null;
        }

        /// <summary>
        /// Requires a non-empty list, since the tile field is read from tiles[0] on each pass. The
        /// break after the list empties keeps that index valid. Gimmicks marked CanBuildOverGimmick
        /// and those without a size requirement block nothing.
        /// </summary>
        private static void RemovePositionsBlockedByOtherGimmicks(OwnerEn owner, List<SeltaliaAsync.Evil.Tile> tiles)
        {
            foreach (var gimmick in World.CmpList<Gimmick>(owner))
            {
                if (gimmick.Entity.Has<CanBuildOverGimmick>())
                    continue;
                var req = gimmick.Entity.Cmp<GimmickDimensionRequirement>();
                if (req == null)
                    continue;

                EvilBounds gimmickBounds = req.GetBounds();

                var field = TileExtensionsServer.GetTileField(tiles[0]).internalData;
                foreach (var tile in gimmickBounds.GetAllTouchedTiles(field))
                    tiles.RemoveStruct(tile);
                if (tiles.Count == 0)
                    break;
            }
        }

        /// <summary>
        /// A tile is blocked when a mana crystal stands on it (unless the template has Library),
        /// when any of its eight neighbours holds a throne room, or when a Surrounding-slot gimmick
        /// lies within one tile in X and Z.
        /// </summary>
        private static bool TileBlocked(SeltaliaAsync.Evil.Tile t, EntityTemplate room)
        {
            //No Room-Manas
            if (!room.Has<Library>())
                foreach (var mana in World.CmpList<ManaCrystal>())
                    if (mana.Entity.Location.Tile == t)
                        return true;

            //No positions next to the throne room
            foreach (var pos in t.EightNeighbours())
                if (Room.Get<ThroneRoom>(pos) != null)
                    return true;

            foreach (var gimmick in World.CmpList<Gimmick>())
            {
                if (gimmick.Slot == GimmickBuildSlot.Surrounding)
                {
                    var delta = gimmick.Entity.Location.Tile - t;
                    if (Math.Abs(delta.X) <= 1 && Math.Abs(delta.Z) <= 1)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With no same-template room beside the tiles, a new room is created, and both
        /// OnRoomCreated and OnRoomBuilt fire. Otherwise the tiles join the first neighbour, the
        /// other neighbours are merged into it, and OnRoomExtended and OnRoomBuilt fire.
        /// </summary>
        private static Room DoCreateOrAdd(OwnerEn owner, EntityTemplate template, IEnumerable<SeltaliaAsync.Evil.Tile> tilesEn)
        {
            var tiles = tilesEn.ToArray();
            RBuildRoomMode.RPlayRoomBuildEffect(tiles);

            var nears = GetNeighbourRoomsSameType(tiles, template).ToArray();
            if (nears.Length == 0)
            {
                var room = Create(owner, template, tiles);
                OnRoomCreated.Raise(room, tiles);
                OnRoomBuilt.Raise(room, tiles);
                return room;
            }
            else
            {
                foreach (var tile in tiles)
                    nears[0].Entity.Area.AddTile(tile);
                for (int i = 1; i < nears.Length; i++)
                    if (nears[i] != nears[0])
                        nears[0].MergeFrom(nears[i]);
                OnRoomExtended.Raise(nears[0], tiles);
                OnRoomBuilt.Raise(nears[0], tiles);
                return nears[0];
            }
        }

        /// <summary>
        /// Collects distinct rooms holding four-way neighbours outside the new tiles whose template
        /// is the same instance as the given one; a template with equal content but another
        /// instance won't match.
        /// </summary>
        private static IEnumerable<Room> GetNeighbourRoomsSameType(IEnumerable<SeltaliaAsync.Evil.Tile> tiles, EntityTemplate template)
        {
            var result = new HashSet<Room>();
            foreach (var tile in tiles)
                foreach (var neighbour in tile.FourNeighbours())
                {
                    if (tiles.Contains(neighbour))
                        continue;
                    var otherRoom = Get(neighbour);
                    if (otherRoom == null) continue;
                    if (!ReferenceEquals(otherRoom.Entity.TemplateNonScene, template)) continue;
                    result.Add(otherRoom);
                }
            return result;
        }


        /// <summary>
        /// Tiles are added between BeginCreate and EndCreate, so the area is already filled when
        /// creation finishes.
        /// </summary>
        private static Room Create(OwnerEn owner, EntityTemplate template, IEnumerable<SeltaliaAsync.Evil.Tile> tiles)
        {
            LoggingBase<IComponent>.Assert(template != null);
            var entity = World.BeginCreate(template);
            entity.Owner = owner;
            var tileArea = entity.Area;
            foreach (var tile in tiles)
                tileArea.AddTile(tile);
            World.EndCreate(entity);
            return entity.Cmp<Room>();
        }

        /// <summary>
        /// Returns component T from the entity of the room holding the tile, or default when no
        /// room holds it.
        /// </summary>
        public static T Get<T>(SeltaliaAsync.Evil.Tile tile)
        {
            var room = Get(tile);
            return (room != null) ? room.Entity.Cmp<T>() : default(T);
        }
        public static IComponent Get(Type roomType, SeltaliaAsync.Evil.Tile tile)
        {
            var room = Get(tile);
            return (room != null) ? room.Entity.Cmp(roomType) : null;
        }

        public static Room Get(SeltaliaAsync.Evil.Tile tile)
        {
            Room room;
            return tile2Room.TryGetValue(tile, out room) ? (Room)room : null;
        }


        /// <summary>
        /// Handlers are registered only for a new creation, while the lookup entries are written on
        /// every call, so all of this room's tiles map to it afterwards.
        /// </summary>
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                this.Entity.Area.TileAreaChanged.Register(OnTileAreaChanged);
                if (!Entity.Location.CanNotMove)
                    Entity.Location.Position = Entity.Area.Center;

                Entity.OnOwnerChanged.Register0(UpdateWallEfficiency);
                TileManager.TileDiggedStatusChanged.Register0(UpdateWallEfficiency);
            }

            foreach (var tile in Entity.Area.Tiles)
                tile2Room[tile] = this;

            UpdateWallEfficiency();
        }

        /// <summary>
        /// A worked case: 1 free neighbour and 3 raw walls, with FortifiedWallBonusRaw 50. The free
        /// count drops to 0 and sourceCount is 3. Raw gives 3/3 × (2 × 50/100 + 1) = 2, so the
        /// factor is 2 × 0.5 + 0.5 = 1.5. A room ringed only by free tiles gets 0.5. Neighbours are
        /// counted per tile edge, so a wall next to two room tiles counts twice.
        /// </summary>
        public void UpdateWallEfficiency()
        {
            float emptyNeighbours = 0, rawNeighbours = 0, tier0Neighbours = 0, tier1Neighbours = 0, tier2Neighbours = 0;

            var sampleTile = Entity.Area.SampleTile;
            // With no sample tile or tile field, the previous factor is kept.
            if (sampleTile == default(SeltaliaAsync.Evil.Tile))
                return;
            var tileField = sampleTile.GetTileField();
            if (tileField == null)
                return;

            var field = tileField.internalData;

            //For now it's just "Wall(0,1,2,3)-Neighbour around an area"
            foreach (var t in Entity.Area.Tiles) //count negative things a la "All points around a room are not digged"
                foreach (var localNeighbour in t.FourNeighbours(field))
                {
                    if (Get(localNeighbour) == this) //is also a tile of our room...
                        continue;
                    if (!tileField.IsInTileField(localNeighbour)) //an empty tile out of the map...
                        continue;

                    if (tileField.IsDigged(localNeighbour))
                    {
                        var door = DoorManager.Instance.GetDoor(localNeighbour);
                        if (door != null)
                        {
                            var gimmick = door.Entity.Cmp<Gimmick>();
                            if (gimmick != null && !gimmick.IsHologram)
                            {
                                // A live door entity that is not a hologram counts as neither free
                                // space nor wall.
                                if (Combat.IsAlive(door.Entity)) continue; //ignore doors as free spaces
                            }
                        }

                        ++emptyNeighbours;
                    }
                    else
                    {
                        // The enum tiers feed counters named one lower: Tier1 goes into
                        // tier0Neighbours, which is weighted by FortifiedWallBonusTier1.
                        switch (tileField.GetLowestTier(t, localNeighbour))
                        {
                            case SeltaliaAsync.Evil.WallTier.Raw: ++rawNeighbours; break;
                            case SeltaliaAsync.Evil.WallTier.Tier1: ++tier0Neighbours; break;
                            case SeltaliaAsync.Evil.WallTier.Tier2: ++tier1Neighbours; break;
                            case SeltaliaAsync.Evil.WallTier.Tier3: ++tier2Neighbours; break;
                        }
                    }
                }

            if (emptyNeighbours > 0)
                --emptyNeighbours; //the one free space is the entrance.

            var sourceCount = emptyNeighbours + rawNeighbours + tier0Neighbours + tier1Neighbours + tier2Neighbours;

            if (sourceCount == 0)
            {
                LoggingBase<IComponent>.Fail(this, "Found a room without ANYTHING around it. That's strange.");
                WallEfficiencyFactor = 1f;
                return;
            }

            var valueExtractedFromRawWall = rawNeighbours / sourceCount * (2 * Constants.Instance.FortifiedWallBonusRaw / 100.0f + 1);
            var valueExtractedFromLeastBombWall = tier0Neighbours / sourceCount * (2 * Constants.Instance.FortifiedWallBonusTier1 / 100.0f + 1);
            var valueExtractedFromMidBombWall = tier1Neighbours / sourceCount * (2 * Constants.Instance.FortifiedWallBonusTier2 / 100.0f + 1);
            var valueExtractedFromHighBombWall = tier2Neighbours / sourceCount * (2 * Constants.Instance.FortifiedWallBonusTier3 / 100.0f + 1);

            float v = valueExtractedFromRawWall
                + valueExtractedFromLeastBombWall
                + valueExtractedFromMidBombWall
                + valueExtractedFromHighBombWall;

            WallEfficiencyFactor = v * 0.5f + 0.5f;
        }

        /// <summary>
        /// A removal clears the lookup entry only when it still points here, so an entry another
        /// room already took over is left alone.
        /// </summary>
        private void OnTileAreaChanged(SeltaliaAsync.Evil.Tile tile, bool added)
        {
            if (added)
                tile2Room[tile] = this;
            else if (Get(tile) == this)
                tile2Room.Remove(tile);

            UpdateWallEfficiency();

            if (!Entity.Location.CanNotMove)
                Entity.Location.Position = Entity.Area.Center;
        }

        /// <summary>
        /// Merger components copy their data first, then the areas are joined, and then the source
        /// room is destroyed, so its Dispose skips the tiles that now point to this room.
        /// </summary>
        public void MergeFrom(Room room)
        {
            foreach (var merger in room.Entity.CmpList<IRoomMerger>())
                merger.CopyRoomTo(this);

            Entity.Area.Union(room.Entity.Area);

            World.Destroy(room);
        }

        #region Gimmick Build Hooks

        /// <summary>
        /// A gimmick with zero extents is never blocked here. Otherwise the new bounds are tested
        /// against every sized gimmick of this room's owner, except those marked
        /// CanBuildOverGimmick, with 0.01 passed as the tolerance.
        /// </summary>
        public LocaContext CanBuildGimmick(OwnerEn owner, EntityTemplate gimmick, ref PosHead location)
        {
            var gimmickBounds = GimmickDimensionRequirement.GetBounds(gimmick, location, false);

            if (gimmickBounds.Extents != Pos.Zero)
            {
                //We see all blocking bounds
                foreach (var gimmickEntity in World.CmpList<Gimmick>(Entity.Owner))
                {
                    if (gimmickEntity.Entity.Has<CanBuildOverGimmick>())
                        continue;
                    var req = gimmickEntity.Entity.Cmp<GimmickDimensionRequirement>();
                    if (req == null)
                        continue;

                    EvilBounds bounds = req.GetBounds();

                    if (EvilBounds.IntersectNoBorder(gimmickBounds, bounds, 0.01f))
                        return Loca.builderror_position_blocked;
                }
            }

            return LocaContext.Null;
        }


        /// since the build position is not valid in the previous step, we need to do the cleanup here.
        public void OnGimmickBuildPreEndCreate(Entity gimmick)
        {
            //#SP0146
            var gimmickReq = gimmick.Cmp<GimmickDimensionRequirement>();
            if (gimmickReq != null)
            {
                // Hits are gathered first and destroyed after the loop, so the list being iterated
                // isn't changed. Blocking gimmicks are refunded; other sized entities are
                // destroyed without a refund.
                var gimmickBounds = gimmickReq.GetBounds();

                if (gimmickBounds.Extents != Pos.Zero)
                {
                    List<Gimmick> gimmicksToRemove = null;
                    List<Entity> entitiesToRemove = null;

                    //We see all blocking bounds
                    foreach (var cmp in World.CmpList<GimmickDimensionRequirement>(Entity.Owner))
                    {
                        EvilBounds bounds = cmp.GetBounds();

                        if (EvilBounds.IntersectNoBorder(gimmickBounds, bounds, 0.01f))
                        {
                            if (cmp.Entity.Has<Gimmick>())
                            {
                                if (gimmicksToRemove == null)
                                    gimmicksToRemove = new List<Gimmick>();
                                gimmicksToRemove.Add(cmp.Entity.Cmp<Gimmick>());
                            }
                            else
                            //so this hits a door...  I think we only need to take care of the decal - I think all other data is handled.
                            {
                                if (entitiesToRemove == null)
                                    entitiesToRemove = new List<Entity>();
                                entitiesToRemove.Add(cmp.Entity);
                            }
                        }
                    }

                    if (gimmicksToRemove != null)
                        foreach (var blockingGimmick in gimmicksToRemove)
                            blockingGimmick.RefundAndDestroy();

                    if (entitiesToRemove != null)
                        foreach (var blockingEntity in entitiesToRemove)
                            World.Destroy(blockingEntity);
                }
            }
        }

        public void OnGimmickBuildPostEndCreate(Entity gimmick)
        {
        }
        #endregion

        public ComponentCreationPriority ConstructionPriority { get { return ComponentCreationPriority.Room; } }

        public EntityCreationPriority EntityConstructionPriority { get { return EntityCreationPriority.OtherRoom; } }

        /// <summary>
        /// Buffs are destroyed from the last index down to the first, and the list is then cleared.
        /// </summary>
        public void Dispose()
        {
            for (int i = roomBuffs.Count - 1; i >= 0; i--)
                World.Destroy(roomBuffs[i]);
            roomBuffs.Clear();

            // Removes the tiles that still point to this room from the shared lookup so later Get
            // calls return null for them; tiles a merge gave to another room keep their entry.
            foreach (var tile in Entity.Area.Tiles)
                if (Get(tile) == this)
                    tile2Room.Remove(tile);
        }

        public override string ToString()
        {
            return (Entity != null) ? Entity.ToString() + ".Room" : "???.Room";
        }
    }
}
