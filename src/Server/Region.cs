/*
 * Region is an entity component that records itself in static lookup tables once its entity
 * finishes creation: by an index derived from its tile position, by its entity's owner, and as the
 * single outside region when it has no tile field. Dispose removes those entries again. On first
 * creation OnEndCreate also builds layered cost fields: a base field for the region, a combined
 * enemy field wrapping it, and two further combined fields wrapping the enemy field. The static
 * GetRegion overloads map positions, tiles and entities back to a registered region.
 */
using System;
using Seltalia.Evil;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof (PhxWorld))]
    public class Region : IDisposable, IComponent, IComponentCreationCallback, IComponentPriorized, IComponentEntityPriorized, IValidatableObject
    {
        #region Persistent Data
        [Persist] [Synch] [Constant] [ExpectedSceneChanged] [NoAllowNull]
        Loca.EntryP<Loca.Player> name;
        [Persist] [Constant] [ExpectedSceneChanged] [HideInScene]
        Tile size;
        [Persist] [Constant] [ExpectedSceneChanged] [HideInScene]
        Tile position;
        #endregion

        /// <summary>
        /// Not persisted; OnEndCreate reads it from the entity each time and creates one only for a
        /// new region that has none.
        /// </summary>
        [NonSerialized]
        ICostField costField;
        [Persist]
        [Description("CostField used by owning monsters. They respect locked doors as blocking.")]
        public CostFieldCombined CostFieldUnitsInHomeRegion;
        [Persist]
        public CostFieldCombined CostFieldEnemy;
        [Persist]
        public CostFieldCombined CostFieldHumanPlayer;

        /// <summary>
        /// Both are cached from the entity in OnEndCreate and stay null until then.
        /// </summary>
        PhxWorld phxWorld;
        NavGrid navGrid;

        public Region()
        {
        }

        #region Basic component stuff

        // Important: Do *not* persist as it is a component! Other components have a ref on this component. So it has to be persisted as a component, that means it has
        // to reside in the component tree from the entity down to the component.

        public Entity Entity { get; private set; }

        public EntityCreationPriority EntityConstructionPriority
        {
            get { return EntityCreationPriority.Region; }
        }

        public ComponentCreationPriority ConstructionPriority
        {
            get { return ComponentCreationPriority.Region; }
        }

        #endregion

        #region Regions static registry

        static Region[] regions = new Region[10];
        /// <summary>
        /// Indexed by the owner enum value cast to int; unlike regions this array never grows, so
        /// an owner value of 17 or more throws.
        /// </summary>
        static Region[] homeRegions = new Region[17];
        static Region outsideRegion = null;

        static void RegisterRegion(Region region)
        {
            int id = RegionShared.TileToRegionIndex(region.Position);
            Logging.Assert(id >= 0);

            if(id < 0)
                return;

            // Doubles until the index fits, so for index 25 a length of 10 grows to 20 and then
            // 40, keeping existing entries.
            while(id >= regions.Length)
            {
                Region[] _regions = regions;
                regions = new Region[_regions.Length * 2];
                Array.Copy(_regions, regions, _regions.Length);
            }

            // A second region with the same index overwrites this slot silently; only
            // UnRegisterRegion asserts on that case.
            regions[id] = region;

            if(region.Entity.Owner != OwnerEn.Invalid)
                homeRegions[(int)region.Entity.Owner] = region;

            if(region.IsOutside)
            {
                Logging.Assert(region, outsideRegion == null, "There can be only one outside region, and we already have '{0}'", outsideRegion);
                outsideRegion = region;
            }
        }

        static void UnRegisterRegion(Region region)
        {
            // Index is recomputed from Position, so it matches the slot RegisterRegion filled only
            // while Position is unchanged.
            int id = region.Index;
            Logging.Assert(id >= 0 && id < regions.Length);
            if(id < 0 || id >= regions.Length)
                return;

            Logging.Assert(regions[id] == region, "Are there more regions with the same id (pos)?");
            regions[id] = null;

            if(region.Entity.Owner != OwnerEn.Invalid)
            {
                Logging.Assert(homeRegions[(int)region.Entity.Owner] == region, "Are there multiple regions with the same owner?");
                homeRegions[(int)region.Entity.Owner] = null;
            }

            // The XOR is true exactly when IsOutside agrees with this region being the tracked
            // outside region.
            Logging.Assert(region, region.IsOutside ^ (region != outsideRegion), "Outside region tracking mismatch.");
            if(region == outsideRegion)
                outsideRegion = null;
        }

        public static Region GetRegion(Pos pos)
        {
            // The index lookup is confirmed by IsInRegion, so a position whose slot holds a region
            // not containing it yields null.
            int index = RegionShared.PosToRegionIndex(pos);

            if(index >= 0 && index < regions.Length && regions[index] != null && regions[index].IsInRegion(pos))
                return regions[index];

            return null;
        }

        public static Region GetRegion(Tile tile)
        {
            // Uses the tile's corner, so tile (3, 4) becomes position (3 * Tile.SIZE, 4 *
            // Tile.SIZE).
            Pos pos = new Pos(tile.X * Tile.SIZE, tile.Z * Tile.SIZE);
            return GetRegion(pos);
        }

        public static Region GetRegion(Entity entity)
        {
            Logging.Assert(!(entity == null));

            if(entity != null)
            {
                // Location wins; Area's sample position is used only for entities without a
                // Location.
                Location loc = entity.Location;
                if(loc != null)
                    return GetRegion(loc.Position);

                TileArea area = entity.Area;
                if(area != null)
                    return GetRegion(area.SamplePosition);
            }

            return null;
        }

        public static Region GetHomeRegion(Entity entity)
        {
            Logging.AssertC(entity, entity.Owner != OwnerEn.Invalid, "Region.GetHomeRegion called for invalid owner");
            // Returns null when the owner has no registered home region; an owner beyond the array
            // length throws.
            return homeRegions[(int)entity.Owner];
        }

        public static Region GetHomeRegion(OwnerEn owner)
        {
            Logging.Assert(owner != OwnerEn.Invalid, "Region.GetHomeRegion called for invalid owner");
            return homeRegions[(int)owner];
        }

        public static Region GetOutsideRegion()
        {
            return outsideRegion;
        }

        #endregion

        #region Region properties

        public Loca.EntryP<Loca.Player> Name
        {
            get { return name; }
        }

        public void OnEndCreate(bool isNewCreated)
        {
            // Registration happens before the cost fields are built, so the region is already
            // findable while they are set up.
            RegisterRegion(this);

            phxWorld = Entity.Cmp<PhxWorld>();
            navGrid = Entity.Cmp<NavGrid>();

            // Create Costfield when a tilefield is given
            costField = Entity.Cmp<ICostField>();

            // On load the persisted cost fields are kept and nothing is rebuilt.
            if(isNewCreated)
            {
                if(costField == null)
                {
                    if(TileField != null)
                    {
                        // With no tile field the region is the outside region and gets a cheap
                        // field reset blank over its position and size.
                        costField = Entity.Add<CostFieldTileField>();
                    }
                    else
                    {
                        costField = Entity.Add<CostFieldCheap>();
                        ((CostFieldCheap)costField).ResetBlank(Position, Size);
                    }
                }

                // Each combined field lives on its own entity and is sized to the region between
                // BeginCreate and EndCreate.
                Entity mastr = World.BeginCreate(typeof(CostFieldCombined));
                CostFieldEnemy = mastr.Cmp<CostFieldCombined>();
                CostFieldEnemy.InitPosSize(Position, Size);
                World.EndCreate(mastr);

                CostFieldEnemy.Add(costField, true);

                mastr = World.BeginCreate(typeof(CostFieldCombined));
                CostFieldUnitsInHomeRegion = mastr.Cmp<CostFieldCombined>();
                CostFieldUnitsInHomeRegion.InitPosSize(Position, Size);
                World.EndCreate(mastr);

                // Units in the home region and human players both layer on the enemy field rather
                // than on the base field directly.
                CostFieldUnitsInHomeRegion.Add(CostFieldEnemy, true);

                mastr = World.BeginCreate(typeof(CostFieldCombined));
                CostFieldHumanPlayer = mastr.Cmp<CostFieldCombined>();
                CostFieldHumanPlayer.InitPosSize(Position, Size);
                World.EndCreate(mastr);

                CostFieldHumanPlayer.Add(CostFieldEnemy, true);
            }

        }

        public void Dispose()
        {
            UnRegisterRegion(this);
        }

        #endregion

        /// <returns>RegionShared.TileToRegionIndex(Position)</returns>
        public int Index
        {
            get { return RegionShared.TileToRegionIndex(Position); }
        }

        public Tile Size
        {
            get { return size; }
        }

        public Tile Position
        {
            get { return position; }
        }

        public PhxWorld PhxWorld
        {
            get { return phxWorld; }
        }

        public NavGrid NavGrid
        {
            get { return navGrid; }
        }

        public TileManager TileManager
        {
            get { return Entity.Cmp<TileManager>(); }
        }

        public TileFieldAccess TileField
        {
            get { return TileManager == null ? null : TileManager.TileField; }
        }

        public TileFieldAccess CloakedTileField
        {
            get { return TileManager == null ? null : TileManager.CloakedTileField; }
        }

        public bool IsOutside
        {
            // No tile manager or no tile field makes the region the outside region, which
            // RegisterRegion allows only once.
            get { return this.TileField == null; }
        }

        /// <summary>
        /// Determines whether this region contains the specified tile.
        /// </summary>
        /// <returns><c>true</c> if it is in region the specified tile; otherwise, <c>false</c>.</returns>
        /// <param name="tile">Tile.</param>
        public bool IsInRegion(Tile tile)
        {
            // Half-open bounds: with position.X 10 and size.X 5, tiles 10 through 14 are inside
            // and 15 is not.
            if(tile.Z < position.Z || tile.Z >= position.Z + size.Z)
                return false;
            if(tile.X < position.X || tile.X >= position.X + size.X)
                return false;

            return true;
        }

        public bool IsInRegion(Pos pos)
        {
            // Upper bounds are inclusive, so with position.X 10 and size.X 5 both 10 * Tile.SIZE
            // and 15 * Tile.SIZE pass, and a point on a shared border fits both neighbours.
            return pos.X >= position.X * Tile.SIZE && pos.X <= (position.X + size.X) * Tile.SIZE
                   && pos.Z >= position.Z * Tile.SIZE && pos.Z <= (position.Z + size.Z) * Tile.SIZE;
        }

        public override string ToString()
        {
            return Entity.ToString();
        }
    }
}
