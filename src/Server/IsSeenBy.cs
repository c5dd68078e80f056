/*
 * Answers whether this entity is visible to a given owner or to that owner's alliance. Answers are
 * cached per owner per AI frame in two bit masks indexed by owner number. OnOwnerChanged rebuilds
 * the allied owners list on creation and on every owner change. IsSeenByOwner refreshes an owner's
 * bit at most once per frame through UpdateIsSeenByOwner, which tries several sources of sight in
 * turn.
 */
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server {
    public class IsSeenBy : IComponent, IComponentCreationCallback, IValidatableObject {
        #region construction

        public Entity Entity { get; private set; }

        #endregion

        #region create

        /// <summary>
        /// Bit n is set when owner n saw the entity at its last refresh.
        /// </summary>
        int isSeenByOwner;
        int cacheFrameNr;
        /// <summary>
        /// Bit n is set when owner n's bit has already been refreshed in frame cacheFrameNr.
        /// </summary>
        int cachedOwnersThisFrame;
        readonly List<OwnerEn> allyOwners = new List<OwnerEn>();

        /// <summary>
        /// The handler is registered only for a new entity, but OnOwnerChanged runs on every
        /// creation, so the ally list is also built after loading.
        /// </summary>
        public void OnEndCreate(bool isNewCreated) {
            {
                if(isNewCreated) {
                    Entity.OnOwnerChanged.Register0(OnOwnerChanged);
                }
            }
            OnOwnerChanged();
        }

        /// <summary>
        /// Allies are the other PlayerStats with the same nonzero Alliance, excluding Nobody. With
        /// no stats, or Alliance 0, the list stays empty.
        /// </summary>
        void OnOwnerChanged() {
            allyOwners.Clear();

            if(Entity.Owner.IsInvalid()) {
                return;
            }

            PlayerStats stats = PlayerStats.GetInstance(Entity.Owner, false);
            if((stats != null) && (stats.Alliance != 0)) {
                foreach(PlayerStats p in World.CmpList<PlayerStats>()) {
                    LoggingBase<IComponent>.Assert(p, p.Entity.Owner != OwnerEn.Invalid, "PlayerStats has invalid owner");
                    if((ReferenceEquals(p, stats) == false) && (p.Alliance == stats.Alliance) && (p.Entity.Owner != OwnerEn.Nobody)) {
                        allyOwners.Add(p.Entity.Owner);
                    }
                }
            }
        }

        /// <summary>
        /// Each owner's bit is refreshed at most once per frame, the first time that owner is asked
        /// in that frame.
        /// </summary>
        public bool IsSeenByOwner(OwnerEn owner) {
            // A newer frame clears every refresh bit. For example, owner 2 asked twice in frame 10
            // is computed once, then computed again in frame 11.
            if(AI.FrameCount > cacheFrameNr) {
                cachedOwnersThisFrame = 0;
                cacheFrameNr = AI.FrameCount;
            }

            int index = (int) owner;
            if((cachedOwnersThisFrame & (1 << index)) == 0) {
                UpdateIsSeenByOwner(owner);
                cachedOwnersThisFrame |= 1 << index;
            }
            return (isSeenByOwner & (1 << index)) != 0;
        }

        /// <summary>
        /// Tries the owner's own view first, then each ally in turn, all through the per-frame
        /// cache.
        /// </summary>
        public bool IsSeenByAlliance(OwnerEn owner) {
            if(IsSeenByOwner(owner)) {
                return true;
            }

            foreach(OwnerEn e in allyOwners) {
                if(IsSeenByOwner(e)) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the entity that made this one visible: the region, a combat partner or an
        /// uncoverer. It returns null when nothing sees it. The bit is cleared first, so every path
        /// that does not set it leaves the owner not seeing.
        /// </summary>
        public Entity UpdateIsSeenByOwner(OwnerEn owner) {
            Entity ret = null;
            {
                ProfilerShared.Start(ProfilerType.ServerGameLogic, "FOW UpdateIsSeenByOwner");

                int flag = 1 << (int) owner;

                isSeenByOwner &= ~flag;

                Pos our = Entity.Location.Position;
                Region region = Region.GetRegion(our);

                // In a region owned by the asking owner, only the discovered state of the tile
                // decides; sectors and uncoverers are never consulted there.
                if((region.IsOutside == false) && (region.Entity.Owner == owner)) {
                    if(region.TileField.GetDiscovered(our.ToTile())) {
                        isSeenByOwner |= flag;

                        ProfilerShared.Stop(ProfilerType.ServerGameLogic, "FOW UpdateIsSeenByOwner");
                        return region.Entity;
                    }
                } else {
                    if(owner.IsHuman()) {
                        RegionSectors sectors = region.Entity.Cmp<RegionSectors>();
                        Sector sector = sectors == null ? null : sectors.FindSectorContaining(our);

                        if((sector != null) && (sector.Owner == owner)) {
                            isSeenByOwner |= flag;

                            ProfilerShared.Stop(ProfilerType.ServerGameLogic, "FOW UpdateIsSeenByOwner");
                            return region.Entity;
                        }
                    }

                    Combat combat = Entity.Combat;

                    foreach(FogOfWarUncover fogOfWarUncover in World.CmpList<FogOfWarUncover>(owner)) {
                        Pos fogOfWarUncoverAt = fogOfWarUncover.Entity.Location.Position;
                        if(our.InRangeSq(fogOfWarUncoverAt, fogOfWarUncover.RadiusSqr)) {
                            Combat fogOfWarCombat = fogOfWarUncover.Entity.Combat;

                            // Dead uncoverers still count for human owners but are skipped for
                            // others.
                            if(owner.IsHuman() == false && fogOfWarCombat != null && fogOfWarCombat.IsDead()) {
                                continue;
                            }

                            // Being in close combat with the uncoverer makes the entity seen
                            // without the height test.
                            if(combat != null && fogOfWarCombat != null && fogOfWarCombat.InCloseCombatWith(combat)) {
                                isSeenByOwner |= flag;

                                ProfilerShared.Stop(ProfilerType.ServerGameLogic, "FOW UpdateIsSeenByOwner");
                                return fogOfWarCombat.Entity;
                            }

                            // The cost field is fetched for this entity's own owner. The height
                            // check then also needs the uncoverer's tile to be discovered, unless
                            // the region has no tile field.
                            ICostField costField = region.GetCostField(Entity.Owner);

                            if(costField != null && costField.HeightLessEqual(fogOfWarUncoverAt, our)) {
                                if((region.TileField == null) || (region.TileField.GetDiscovered(fogOfWarUncoverAt.ToTile()))) {
                                    isSeenByOwner |= flag;

                                    ProfilerShared.Stop(ProfilerType.ServerGameLogic, "FOW UpdateIsSeenByOwner");
                                    return fogOfWarUncover.Entity;
                                }
                            }
                        }
                    }
                }

                // The profiler is stopped on every return path, including the early ones above.
                ProfilerShared.Stop(ProfilerType.ServerGameLogic, "FOW UpdateIsSeenByOwner");
            }

            return null;
        }

        #endregion
    }
}
