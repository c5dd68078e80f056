/*
 * Runs a player's throne room: the tier, the positions it owns, the dungeon heart and the lord,
 * monster hiring, and tier upgrades. When a new room is created, OnEndCreate sets the starting
 * tier and its buff, turns the editor-relative positions into world positions, creates the child
 * entities and subscribes to evilness gains. Evilness gains only post notifications that an
 * upgrade is available. The upgrade itself goes through CanUpgrade and Upgrade, which pay, apply a
 * buff, raise Tier and re-fortify walls. The spawner found at creation is shared by Spawn,
 * ResetCooldown and CanResetCooldown.
 */
#define DEBUG

using SeltaliaAsync.Evil;
using System.Linq;
using Seltalia.Shared;
using System;

namespace Seltalia.Server {
    [AutoAddComponent(typeof(DungeonCloakObserver))]
    public class ThroneRoom : IComponent, IComponentCreationCallback, IComponentEntityPriorized, IUpgrade, IRoom, Seltalia.Shared.IValidatableObject {
        /// <summary>
        /// The relative location of the dungeon heart inside the throne room.
        /// </summary>
        [RelativePosition(OnlyWhenNotPlaying = true)]
        [Persist, Synch]
        PosHead dungeonHeartLocation;
        /// <summary>
        /// Not persisted; after a load it is found again through DungeonHeart.GetInstance at the
        /// end of OnEndCreate.
        /// </summary>
        [NonSerialized]
        DungeonHeart dungeonHeart;
        /// <summary>
        /// Not persisted; fetched again from the entity's managers on every OnEndCreate.
        /// </summary>
        [NonSerialized]
        ThroneRoomSpawner spawner;

        /// <summary>
        /// TheLord entity that is created as a child of the throne room.
        /// </summary>
        [Persist, Synch, Hidden]
        public Location TheLord;

        [Persist, Hidden, Synch]
        bool hideTheLord;

        [NoReorder, RelativePosition(OnlyWhenNotPlaying = true)]
        [Persist, NoListAddRemove, MonsterSpawnIndex, Constant, AllowChildSceneView]
        [LabelFrom(Function="_Editor_GetLabelForMonsterType")]
        public Pos[] SpawnPositions;

        /// <summary>
        /// The sensor area used by IsInsideDismissHole. Spawn also uses its inner center as the
        /// place to show the gold cost when no entity is returned.
        /// </summary>
        [NoAllowNull]
        [Persist]
        public PhxCircleSensor dismissHole;

        /// <summary>
        /// Buff template applied when upgrading the throne room to tier 2.
        /// </summary>
        [Persist, Constant, Synch]
        [AllowInplace(MonoBehaviours = true), AllowNew(AssetFolder = "Assets/Templates/Misc/Buffs", AssetNameHint = "ThroneRoom Upgrade Tier 2"), EvilRequireComponent(typeof(Buff))]
        EntityTemplate upgradeTier2;

        /// <summary>
        /// Buff template applied when upgrading the throne room to tier 3.
        /// </summary>
        [Persist, Constant, Synch]
        [AllowInplace(MonoBehaviours = true), AllowNew(AssetFolder = "Assets/Templates/Misc/Buffs", AssetNameHint = "ThroneRoom Upgrade Tier 3"), EvilRequireComponent(typeof(Buff))]
        EntityTemplate upgradeTier3;

        /// <summary>
        /// Center of the strike area, relative to the throne room.
        /// </summary>
        [Persist, RelativePosition(OnlyWhenNotPlaying = true)]
        public Pos StrikeAreaCenter;

        /// <summary>
        /// Where creatures will gather when praising.
        /// </summary>
        [Persist, RelativePosition(OnlyWhenNotPlaying = true), Synch]
        PosHead praiseCenter;

        /// <summary>
        /// How large is the strike area?
        /// </summary>
        [Persist, EditorRadius("1,0,0", CenterProperty = "StrikeAreaCenter")]
        public float StrikeAreaRadius = 3;

        /// <summary>
        /// The current tier of the dungeon.
        /// </summary>
        [Persist, Synch]
        int tier = 1;

        /// <summary>
        /// The relative positions of the royal treasury.
        /// </summary>
        [Persist, RelativePosition(OnlyWhenNotPlaying = true), AllowChildSceneView, ExpectedSceneChanged]
        public Pos[] RoyalTreasuryPosition = new Pos[0];

        /// <summary>
        /// The relative position of the royal crystal.
        /// </summary>
        [Persist, RelativePosition(OnlyWhenNotPlaying = true), ExpectedSceneChanged]
        public Pos RoyalCrystalPosition = Pos.Zero;

        /// <summary>
        /// How many evilness points are needed to advance in tier?
        /// </summary>
        [Persist, Constant, Synch, Description("How many evilness points are needed to advance in tier?")]
        float evilnessTier2 = 10;

        /// <summary>
        /// Evilness threshold for tier 3, compared in OnEvilnessGained, CanUpgrade and UpgradeTier.
        /// </summary>
        [Persist, Constant, Synch, Description("How many evilness points are needed to advance in tier?")]
        float evilnessTier3 = 30;
        
        /// <summary>
        /// Gold cost to re-spawn all creatures.
        /// </summary>
        [Persist, Constant, Synch]
        float spawnCreaturesGoldCost = 500;

        /// <summary>
        /// Mana cost to re-spawn all creatures.
        /// </summary>
        [Persist, Constant, Synch]
        float spawnCreaturesManaCost = 200;

        /// <summary>
        /// Half-width in degrees of the praise arc; angles are drawn from -PraiseArc to +PraiseArc.
        /// </summary>
        [Persist]
        public float PraiseArc = 50;

        /// <summary>
        /// Lower bound of the random distance from praiseCenter when praising.
        /// </summary>
        [Persist]
        public float PraiseMin = 3;

        /// <summary>
        /// Upper bound of the random distance from praiseCenter when praising.
        /// </summary>
        [Persist]
        public float PraiseMax = 5;
           
        #region initialization

        public Entity Entity { get; private set; }

        [Buffable]
        bool HideTheLord {
            get {
                return hideTheLord;
            }
            set {
                ServerUtils.Set<bool>(this, 19481, ref hideTheLord, value);
            }
        }

        public int Tier {
            get {
                return tier;
            }
            // Marks the tier dirty for sync. The starting tier in OnEndCreate is written to the
            // field directly, before the room is fully set up.
            private set {
                tier = value;
                Dirty_ThroneRoom.Tier(this, tier);
            }
        }

        /// <summary>
        /// Returns the owner's first throne room, or null if that owner has none.
        /// </summary>
        public static ThroneRoom GetInstance(Seltalia.Shared.OwnerEn owner) {
            return World.CmpList<ThroneRoom>(owner).FirstOrDefault();
        }

        /// <summary>
        /// Sets up the throne room, its positions and its child entities.
        /// </summary>
        /// <param name="isNewCreated">Flag stating that this is a new room.</param>
        public void OnEndCreate(bool isNewCreated) {
            // Fetched for every room, because the throne room position below is set on loads as
            // well as on creation.
            var playerStats = ManagerComponent<PlayerStats>.GetInstance(Entity.Owner, true);
            if (isNewCreated) {
                // Outside a campaign, a nonzero StartingDungeonTier from the game settings
                // overrides the default tier of 1. The matching tier buff is then applied.
                if (!ServerUtils.CurrentSceneInfo.IsCampaign()) {
                    var gameSettings = ServerUtils.CurrentGameSettings;
                    if (gameSettings.StartingDungeonTier != 0) {
                        tier = ServerUtils.CurrentGameSettings.StartingDungeonTier;
                    }
                }
                playerStats._SetTierInit(tier);
                if (tier == 2) {
                    Buff.Create(Entity, upgradeTier2);
                } else if (tier == 3) {
                    Buff.Create(Entity, upgradeTier3);
                }
            }
            spawner = Entity.GetManager<ThroneRoomSpawner>();
            UpgradeAllWalls();
            playerStats.ThroneRoomPosition = Entity.Cmp<TileArea>().Center;
            if (isNewCreated) {
                // Relative positions are multiplied by the room's location only for a new room.
                // They are persisted afterwards, so converting them again on a load would move
                // them a second time.
                var lp = Entity.Location.location;
                dungeonHeartLocation = lp * dungeonHeartLocation;
                if (SpawnPositions != null) {
                    for (int i = 0; i < SpawnPositions.Length; ++i) {
                        SpawnPositions[i] = lp * SpawnPositions[i];
                    }
                }
                StrikeAreaCenter = lp * StrikeAreaCenter;
                praiseCenter = lp * praiseCenter;

                dismissHole.SetParent(this);
                dismissHole.SetLocationComponent(Entity.Location);


                for (int i = 0; i < RoyalTreasuryPosition.Length; i++) {
                    RoyalTreasuryPosition[i] = lp * RoyalTreasuryPosition[i];
                }
                
                RoyalCrystalPosition = lp * RoyalCrystalPosition;
                

                // Children are begun, placed and only then finished with World.EndCreate, so their
                // location is set before their own creation callbacks run.
                var dungeonHeartTemplate = Entity.Template.Child("DungeonHeart");
                if (dungeonHeartTemplate != null) {
                    dungeonHeart = Entity.BeginCreateChild(dungeonHeartTemplate, false).Cmp<DungeonHeart>();
                    dungeonHeart.Entity.Location.location = dungeonHeartLocation;
                    World.EndCreate(dungeonHeart.Entity);
                }
                TheLord = Entity.BeginCreateChild(Entity.Template.Child("TheLord"), false).Location;
                TheLord.location = praiseCenter;
                World.EndCreate(TheLord.Entity);

                dungeonHeart.InitTheLord(TheLord.Entity);

                // The blacklist event shares this handler so that the upgrade notice is checked
                // again when the blacklist changes.
                Entity.GetManager<EvilnessManager>().OnEvilnessGained.Register(OnEvilnessGained);
                Entity.GetManager<Seltalia.Server.RingMenuManager>().OnItemBlacklisted.Register0(OnEvilnessGained);
            }
            if (dungeonHeart == null)
                dungeonHeart = DungeonHeart.GetInstance(Entity.Owner);
        }


        /// <summary>
        /// Is any of this players dismiss holes currently containing the given position.
        /// </summary>
        public static bool IsInsideDismissHole(Seltalia.Shared.OwnerEn owner, Pos position) {
            // Uses the owner's first throne room and returns false when the owner has none.
            var tr = World.CmpList<ThroneRoom>(owner).FirstOrDefault();
            if (tr == null)
                return false;
            return tr.dismissHole.Contains(position, 0);
        }

        #region upgrading walls
        /// <summary>
        /// Checks all four neighbours of every room tile and upgrades each wall that JobManager
        /// allows at the current tier. The wall tier is the bit 1 &lt;&lt; Tier, for example 2 at
        /// tier 1 and 8 at tier 3. UpgradeTier calls this again so walls follow the new tier.
        /// </summary>
        void UpgradeAllWalls() {
            var area = ServerUtils.GetRegion(this).TileField;
            foreach (var tile in Entity.Area.Tiles) {
                foreach (var neighbour in tile.FourNeighbours()) {
                    if (JobManager.CanFortify(area, null, tile, neighbour, Tier))
                        area.UpgradeWall(tile, neighbour, (WallTier)(1 << Tier));
                }
            }
        }
        #endregion

        /// <summary>
        /// Get called via EvilnessManager.OnEvilnessGained Event.
        /// Check ThrowneRoom properties against increased evilness Value.
        /// </summary>
        void OnEvilnessGained() {
            // Only the next tier is checked, and a blacklisted tier upgrade suppresses its notice.
            // Reaching a threshold here only notifies; it never upgrades.
            var blackList = ManagerComponent<Seltalia.Server.RingMenuManager>.GetInstance(Entity.Owner, true);
            if (tier < 2) {
                if (Entity.GetManager<EvilnessManager>().Evilness >= evilnessTier2) {
                    if (blackList != null && blackList.IsTierUpgradeBlacklisted(2))
                        return;
                    var nm = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
                    if (nm != null)
                        nm.Notify(NotificationType.NewDungeonlevel2Available, null);
                }
            } else if (tier < 3) {
                if (Entity.GetManager<EvilnessManager>().Evilness >= evilnessTier3) {
                    if (blackList != null && blackList.IsTierUpgradeBlacklisted(3))
                        return;
                    var nm = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
                    if (nm != null)
                        nm.Notify(NotificationType.NewDungeonlevel3Available, null);
                }
            }
        }

        /// <summary>
        /// Rejects any target other than Tier + 1, so tier 3 cannot be reached directly from tier
        /// 1. The template's BuildCost is paid only if it has one, and its buff is applied before
        /// Tier changes. The new tier then goes to PlayerStats and the walls.
        /// </summary>
        void UpgradeTier(int targetTier, EntityTemplate template) {
            if (targetTier != Tier + 1) {
                Logging.Fail(this, "Can only upgrade to next tier {0}", Tier + 1);
                return;
            }
            var costBase = template.Cmp<BuildCost>();
            if (costBase != null)
                BuildCost.Pay(Entity.Owner, template);
            Buff.Create(Entity, template);
            Tier = targetTier;

            var stats = ManagerComponent<PlayerStats>.GetInstance(Entity.Owner, true);
            stats.UpgradeToTier(Tier);
            UpgradeAllWalls();

            var nm = ManagerComponent<NotificationManager>.GetInstance(Entity.Owner, false);
            if (nm != null) {
                if (Tier == 2) {
                    nm.DeleteSingletonNotification(NotificationType.NewDungeonlevel2Available);

                    // Evilness may already exceed the tier-3 threshold. OnEvilnessGained only runs
                    // on a new gain, so the tier-3 notice is posted here right away.
                    if (Entity.GetManager<EvilnessManager>().Evilness >= evilnessTier3) {
                        nm.Notify(NotificationType.NewDungeonlevel3Available, Entity);
                    }
                } else if (Tier == 3) {
                    nm.DeleteSingletonNotification(NotificationType.NewDungeonlevel3Available);

                    RGlobalPlatformManager.SetAchievement(Entity.Owner, SteamAchievement.ACH_dungeonlevel3);
                }
            }

            // Find new research possibilities after the upgrade.
            foreach (var workstation in World.CmpList<ArmoryWorkstation>())
                workstation.FindNewResearch();
        }
        #endregion

        #region Praise location AI3000

        /// <summary>
        /// Calculates the position a creature should move to when praising.
        /// </summary>
        /// <returns>A point in the dungeon.</returns>
        public Pos GetRandomPraiseLocation() {
            // If the dungeon heart is not valid, this falls back to a random point on a random
            // tile of the room.
            if (!dungeonHeart.IsValid()) {
                Logging.Error("Do not know the dungeon heart for praising. Returning random location.", this);
                Tile tile = Entity.Area.Random;
                return tile.GetRandomPoint();
            }
            return _GetRandomPraiseLocation(praiseCenter, PraiseArc, PraiseMin, PraiseMax);
        }

        /// <summary>
        /// Calculates a random praise location within an arc around the given location.
        /// </summary>
        public static Pos _GetRandomPraiseLocation(PosHead heartLocation, float praiseArc, float praiseMin, float praiseMax) {
            // With the defaults 3, 5 and 50, the distance is drawn from 3 to 5 and the angle from
            // -50 to 50 degrees. The point (0, dist) is rotated by that angle and then transformed
            // by heartLocation, giving a spot in a fan in front of that position.
            float dist = RandomUtil.NextFloat(praiseMin, praiseMax);
            float angle = RandomUtil.NextFloat(-praiseArc, praiseArc);
            return heartLocation * (new Pos(0, dist).RotateDeg(angle));
        }

        #endregion


        #region IUpgrade Members

        /// <summary>
        /// Returns a localized error, or LocaContext.Null when the upgrade is allowed. Tier3 also
        /// requires tier 2 already reached. Unknown ids pass as allowed.
        /// </summary>
        public LocaContext CanUpgrade(string upgradeId) {
            if (upgradeId == "Tier2") {
                if (tier >= 2)
                    return (LocaContext)Loca.upgrade_already;
                if (Entity.GetManager<EvilnessManager>().Evilness < evilnessTier2)
                    return (LocaContext)Loca.builderror_not_enough_evilness;
            } else if (upgradeId == "Tier3") {
                if (tier >= 3)
                    return (LocaContext)Loca.upgrade_already;
                if (tier < 2)
                    return (LocaContext)Loca.builderror_dependency_not_met;
                if (Entity.GetManager<EvilnessManager>().Evilness < evilnessTier3)
                    return (LocaContext)Loca.builderror_not_enough_evilness;
            }

            return LocaContext.Null;
        }

        #endregion

        #region respawn all creatures

        /// <summary>
        /// Checks every condition before paying gold and then mana, and respawns through the shared
        /// spawner.
        /// </summary>
        public void ResetCooldown() {
            var ctx = CanResetCooldown();
            if (ctx.NotifyIfError(Entity.Owner))
                return;

            Entity.GetManager<TreasureManager>().TryPay(spawnCreaturesGoldCost);
            Entity.GetManager<SpellManager>().TryPay(spawnCreaturesManaCost);

            spawner.SpawnAll();
        }

        /// <summary>
        /// Checks in a fixed order, so "all creatures off cooldown" is reported before any shortage
        /// of gold or mana.
        /// </summary>
        LocaContext CanResetCooldown() {
            // Nothing to do.
            if (spawner.AllCreaturesOffCooldown())
                return (LocaContext)Loca.throne_room_all_creatures_off_cooldown;
            if (Entity.GetManager<TreasureManager>().Current < spawnCreaturesGoldCost)
                return (LocaContext)Loca.not_enough_gold;
            if (Entity.GetManager<SpellManager>().Mana < spawnCreaturesManaCost)
                return (LocaContext)Loca.not_enough_mana;

            return LocaContext.Null;
        }

        #endregion

        #region IUpgradable MEMBERS

        /// <summary>
        /// Unknown ids do nothing. UpgradeTier checks the tier order again, even if CanUpgrade was
        /// skipped.
        /// </summary>
        public void Upgrade(string upgradeId) {
            if (upgradeId == "Tier2") {
                UpgradeTier(2, upgradeTier2);
            } else if (upgradeId == "Tier3") {
                UpgradeTier(3, upgradeTier3);
            }
        }

        #endregion

        #region spawn

        /// <summary>
        /// type indexes spawner.MonsterPrefabs. The global cooldown and the focus check apply only
        /// to a type's first spawn. For example, 8 of 10 focus points plus a monster costing 3
        /// gives 11 &gt; 10, so it is rejected.
        /// </summary>
        public LocaContext Spawn(int type) {
            var template = spawner.MonsterPrefabs[type];
            if (template == null)
                return (LocaContext)Loca.internal_error;

            if (spawner.IsFirstSpawn(type)) {
                if (spawner.GlobalNextRespawnTime > 0)
                    return (LocaContext)Loca.error_unit_spawn_global_cooldown;

                var ip = Entity.GetManager<ImpersonateManager>(false);
                int focus = HiringInfo.GetFocusPoints(template);
                if (ip != null && focus > 0 && ip.FocusPoints + focus > ip.FocusPointsMax) {
                    return (LocaContext)Loca.builderror_not_enough_focus_points;
                }
            }

            // space for monster
            var roomCtx = spawner.HasRoomNeededToSpawn(type);
            // A valid context from the room check is the reason spawning cannot go ahead, so it is
            // returned unchanged.
            if (roomCtx.Valid)
                return roomCtx;

            // It is not on cooldown, no check here
            // It is just that you can not push it into the spawnqueue
            // when it is on cooldown already (Because they are waiting for the next free spawn slot.
            var treasure = Entity.GetManager<TreasureManager>();
            var cost = HiringInfo.GetEffectiveHiringCost(template, Entity.Owner);
            // When this type is on cooldown or already queued, the request fails as maxed only if
            // the spawn queue is full and the player could afford the cost.
            if (spawner.IsOnCooldown(type) || spawner.GetSpawnLaterCount(type) > 0) {
                // Allow players that have a monster on cooldown to call for more if they can pay for them.
                if (!spawner.CanAddToSpawnQueue(type) && treasure.Current >= cost)
                    return (LocaContext)Loca.builderror_maxed;
            }

            if (cost > 0 && !treasure.TryPay(cost))
                return (LocaContext)Loca.not_enough_gold;

            Entity newE;
            bool retn = spawner.TrySpawn(type, out newE, true);
            // If spawning fails after payment, the cost is given back as global loot.
            if (!retn) {
                Logging.Fail(this, "spawner.TrySpawn unexpectedly could not spawn type {0}.", type);
                treasure.AddOrCreateLootGlobal(cost, default(Pos));
                return LocaContext.Null;
            }

            RSoundManager.PlaySound(Entity.Owner, Entity, "unit_recruit", false);

            if (newE != null) {
                RPopup.FloatingNumberOn(newE, -cost, FloatingNumber.Gold);
            } else {
                RPopup.FloatingNumberAt(dismissHole.CenterInside, -cost, FloatingNumber.Gold);
            }
            return LocaContext.Null;
        }

        #endregion


        #region IComponentEntityPriorized Members

        public EntityCreationPriority EntityConstructionPriority {
            get { return EntityCreationPriority.ThroneRoom; }
        }

        #endregion
    }
}
