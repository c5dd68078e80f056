/*
 * Validates, places and creates buildable gimmick entities for an owner, and tracks on the server
 * whether each one is still a hologram or deactivated. A build request comes in through the
 * BuildGimmick RPC. It runs CanBuild first, which checks cost, snaps rotation and position, asks
 * room callbacks, then checks the dug tile, room rules, overlap with other gimmicks and the
 * corridor rule. Only when CanBuild reports no error does DoBuildGimmick create the entity, pay
 * the cost and possibly start it as a hologram. CanBuild takes the location by ref, so
 * DoBuildGimmick receives the adjusted position and heading. OnEndCreate then hooks combat and
 * deactivation events for newly created gimmicks.
 */
using System;
using System.Collections.Generic;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server {
    [AutoAddComponent(typeof (RGimmickClient))]
    [EvilRequireComponent(typeof (Location))]
    public class Gimmick : IDisposable, IComponent, IComponentCreationCallback, IValidatableObject {
        #region construction

        public Entity Entity { get; private set; }

        #endregion

        #region core

        /// <summary>
        /// Read from the template default in CanBuild, where the Surrounding value also forbids any
        /// room on the eight tiles around the build tile.
        /// </summary>
        [Constant]
        [Persist]
        [Synch]
        GimmickBuildSlot slot;

        public GimmickBuildSlot Slot {
            get {
                return slot;
            }
        }

        [Hidden]
        [Synch]
        [Description("If set, the gimmick is not finished building yet.")]
        [Persist]
        bool isHologram;

        /// <summary>
        /// Reference-counted deactivation flag. OnEndCreate hooks its activated and deactivated
        /// events so the enemy-acceptance veto follows its value.
        /// </summary>
        [Synch]
        [Hidden]
        [Persist]
        RefCountedBool deactivated = new RefCountedBool();

        /// <summary>
        /// Exposes the stored counter through With, passing this component and the property name.
        /// OnDeactivatedChange and OnAcceptEnemies read it as a bool.
        /// </summary>
        [Buffable]
        public RefCountedBool Deactivated {
            get {
                return deactivated.With(this, "Deactivated", 48145);
            }
        }

        #endregion

        #region need corridor

        /// <summary>
        /// Read in two places. CanBuild uses the template default to require a corridor tile.
        /// DoBuildGimmick uses this instance value to turn the new entity to heading 90 when the
        /// tile to its east is dug.
        /// </summary>
        [Constant]
        [Persist]
        public bool needsCorridor;

        #endregion

        #region needs room

        /// <summary>
        /// CanBuild only checks whether this is null. Null forbids building inside a room; any type
        /// requires a room. The room's actual type is not compared there.
        /// </summary>
        [Constant]
        [Persist]
        [NoAllowAbstract]
        [NeedsInterfaceOrBase(typeof (IRoom))]
        Type needsRoom;

        #endregion

        #region snapping

        /// <summary>
        /// The template defaults of this field and rotationSnapping drive how CanBuild snaps the
        /// position and heading.
        /// </summary>
        [Constant]
        [Persist]
        GimmickBuildSnapping snapping;

        [Constant]
        [Persist]
        GimmickBuildRotationSnapping rotationSnapping;

        #endregion

        #region hologram

        public bool IsHologram {
            get {
                return isHologram;
            }
            set {
                // Setting the same value returns at once, so events and combat counters change
                // only on a real transition and the Ignored increments and decrements stay paired.
                if(isHologram == value) {
                    return;
                }

                isHologram = value;

                // While the entity is not valid, only the field changes and no events, counters or
                // room updates happen.
                if(!Entity.Valid) {
                    return;
                }

                Dirty_Gimmick.IsHologram(this, value);
                WorkshopManager.UpdateToolboxesCount(Entity.Owner);

                // Finishing the build raises OnBuild, makes rooms on the four neighbouring tiles
                // recompute wall efficiency, stops combat from ignoring the entity and rechecks
                // its brain.
                if(isHologram == false) {
                    OnBuild.Raise(this);
                    foreach(Tile tile in TileExtensionsServer.FourNeighbours(Entity.Location.Tile)) {
                        Room room = Room.Get(tile);

                        if(room != null) {
                            room.UpdateWallEfficiency();
                        }
                    }

                    if(Entity.Combat != null) {
                        Entity.Combat.Ignored.Decrement(this);
                    }

                    if(Entity.Brain != null) {
                        Entity.Brain.CheckBrain();
                    }
                } else {
                    // Returning to hologram raises OnUnbuild and makes combat ignore the entity
                    // again.
                    OnUnbuild.Raise(this);
                    if(Entity.Combat != null) {
                        Entity.Combat.Ignored.Increment(this);
                    }
                }
            }
        }

        #endregion

        #region inform player when deactivated

        [Constant]
        [Persist]
        bool informPlayerWhenDeactivated;

        /// <summary>
        /// Defaults to true, unlike informPlayerWhenDeactivated. Both are only read in OnEndCreate
        /// for a newly created entity.
        /// </summary>
        [Constant]
        [Persist]
        bool informPlayerWhenDied = true;

        #endregion

        #region hooks

        /// <summary>
        /// A new registrar object is built on every get, keyed by this component and the event
        /// name.
        /// </summary>
        public EventRegistrar<EventManager.SenderOnly<Gimmick>, Gimmick> OnBuild {
            get {
                return new EventRegistrar<EventManager.SenderOnly<Gimmick>, Gimmick>(this, "OnBuild");
            }
        }

        public EventRegistrar<EventManager.SenderOnly<Gimmick>, Gimmick> OnUnbuild {
            get {
                return new EventRegistrar<EventManager.SenderOnly<Gimmick>, Gimmick>(this, "OnUnbuild");
            }
        }

        #endregion

        #region build

        /// <summary>
        /// Returns the first error found as a valid LocaContext, or LocaContext.Null when building
        /// is allowed. Snapping and room callbacks change location in place even when a later check
        /// fails.
        /// </summary>
        public static LocaContext CanBuild(OwnerEn owner, EntityTemplate template, ref PosHead location) {
            {
                // Cost is checked first, so a template the owner cannot afford fails before any
                // snapping.
                IComponentTemplate buildCost = template.Cmp<BuildCost>();
                if(buildCost != null) {
                    LocaContext c = BuildCost.CanBuild(owner, template);
                    if(c.Valid) {
                        return c;
                    }
                }
            }

            IComponentTemplate template_gimmick = template.Cmp<Gimmick>();
            // A template without a Gimmick component passes without further checks.
            if(template_gimmick == null) {
                return LocaContext.Null;
            }

            {
                // Handle rotation snapping:

                GimmickBuildRotationSnapping rotationSnapping = template_gimmick.GetDefaultValue<GimmickBuildRotationSnapping>("RotationSnapping");
                if(rotationSnapping == GimmickBuildRotationSnapping.None) {
                    location.Heading = Heading.Identity;
                } else if(rotationSnapping == GimmickBuildRotationSnapping.NinetyDegree) {
                    // Rounds to the nearest multiple of 90. For example, 130 gives (130+45)/90 =
                    // 1.94, truncated to 1, so 90; 44 gives 89/90, truncated to 0.
                    location.Heading = new Heading((int) ((location.Heading.Angle + 45) / 90) * 90);
                } else if(rotationSnapping == GimmickBuildRotationSnapping.TwoSides) {
                    // Only angles strictly between 225 and 315 become 270; every other angle, 90
                    // for example, becomes 0.
                    location.Heading = new Heading(location.Heading.Angle < 315 && location.Heading.Angle > 225 ? 270 : 0);
                }

                // Handle snapping:

                GimmickBuildSnapping snapping = template_gimmick.GetDefaultValue<GimmickBuildSnapping>("Snapping");

                if(snapping == GimmickBuildSnapping.NavCell) {
                    // GetSnapOffset depends on the heading, which is why rotation snapping must
                    // run before position snapping.
                    location.Position = location.Position.SnapTo(NavCell.Width, GetSnapOffset(template, location.Heading));
                } else if(snapping == GimmickBuildSnapping.Tile) {
                    location.Position = location.Position.SnapTo(Tile.SIZE, GetSnapOffset(template, location.Heading));
                } else if(snapping == GimmickBuildSnapping.Crystal) {
                    Pos position = location.Position;
                    // Picks the owner's crystal with the smallest squared distance. The position
                    // moves onto that crystal only if it is within range 3; otherwise it stays
                    // where it was.
                    ManaCrystal nearestCrystal = World.CmpList<ManaCrystal>(owner).MinItem((ManaCrystal m) => m.Entity.Location.Position.DistanceSq(position));
                    if(nearestCrystal != null) {
                        if(nearestCrystal.Entity.Location.Position.InRange(position, 3)) {
                            location.Position = nearestCrystal.Entity.Location.Position;
                        }
                    }
                }
            }

            Tile tileLocation = location.Position.ToTile();
            Room room = Room.Get(tileLocation);

            if(room != null) {
                // Each room callback may return its own error and may also rewrite location
                // through ref. The first valid error ends the check.
                foreach(IRoomGimmickBuildCallback c in room.Entity.CmpList<IRoomGimmickBuildCallback>()) {
                    LocaContext context = c.CanBuildGimmick(owner, template, ref location);
                    if(context.Valid) {
                        return context;
                    }
                }
            }

            // Recomputed because a room callback may have moved location. The room variable still
            // holds the room found before the callbacks ran.
            tileLocation = location.Position.ToTile();
            {
                // Building is refused on any tile that has not been dug out.
                if(!tileLocation.IsDigged()) {
                    return Loca.builderror_position_blocked;
                }
            }

            {
                Type needsRoom = template_gimmick.GetDefaultValue<Type>("NeedsRoom");
                if((ReferenceEquals(needsRoom, null)) && room != null) {
                    // Cannot build in room
                    return Loca.builderror_must_not_in_room;
                } else if((!ReferenceEquals(needsRoom, null)) && room == null) {
                    return Loca.builderror_needs_room.Get<Loca.Gimmick>(template);
                }
            }

            {
                // The candidate's bounds are tested against every bounds from
                // FindAllBlockingGimmickBounds, with a tolerance of 0.01.
                EvilBounds boundsInParam = GimmickDimensionRequirement.GetBounds(template, location, true);

                foreach(EvilBounds bounds in FindAllBlockingGimmickBounds(owner)) {
                    if(EvilBounds.IntersectNoBorder(bounds, boundsInParam, 0.01f)) {
                        return Loca.builderror_position_blocked;
                    }
                }

                // Surrounding-slot gimmicks may not have a room on any neighbouring tile,
                // diagonals included.
                if(template_gimmick.GetDefaultValue<GimmickBuildSlot>("Slot") == GimmickBuildSlot.Surrounding) {
                    foreach(Tile tileNeighbour in tileLocation.EightNeighbours()) {
                        if(Room.Get(tileNeighbour) != null) {
                            return Loca.builderror_must_not_in_room;
                        }
                    }
                }

                // Checked last, so a blocked or room-related error is reported before a missing
                // corridor.
                if(template_gimmick.GetDefaultValue<bool>("NeedsCorridor") && !tileLocation.IsCorridor()) {
                    return Loca.builderror_needs_corridor;
                }

                return LocaContext.Null;
            }
        }

        /// <summary>
        /// Yields lazily, one bounds per owned gimmick. Gimmicks whose Combat is dead and gimmicks
        /// carrying CanBuildOverGimmick are skipped; gimmicks without Combat always count.
        /// </summary>
        public static IEnumerable<EvilBounds> FindAllBlockingGimmickBounds(OwnerEn owner) {
            foreach(Gimmick g in World.CmpList<Gimmick>(owner)) {
                if((g.Entity.Combat != null) && !g.Entity.Combat.Alive) {
                    continue;
                }
                if(g.Entity.Has<CanBuildOverGimmick>()) {
                    continue;
                }

                EvilBounds bounds = GimmickDimensionRequirement.GetBounds(g.Entity.Template, g.Entity.Location.location, true);
                yield return bounds;
            }
        }

        /// <summary>
        /// The offset is half the template's X and Y dimensions in tiles, times Tile.SIZE, and zero
        /// without a GimmickDimensionRequirement. Headings within 45 degrees of 90 or 270 swap the
        /// axes. For example, X=3 and Y=1 give (1.5, 0.5) tiles at heading 0 and (0.5, 1.5) at
        /// heading 270, since 270 % 180 = 90 and |90-90| &lt; 45.
        /// </summary>
        static Pos GetSnapOffset(EntityTemplate template, Heading heading) {
            IComponentTemplate htemplate = template.Cmp<GimmickDimensionRequirement>();
            Pos ret = Pos.Zero;

            if(htemplate != null) {
                ret.X = htemplate.GetDefaultValue<float>("X") / 2.0f * Tile.SIZE;
                ret.Z = htemplate.GetDefaultValue<float>("Y") / 2.0f * Tile.SIZE;
            }


            bool rotated = Math.Abs((heading.Angle % 180) - 90) < 45;
            return rotated ? new Pos(ret.Z, ret.X) : ret;
        }

        /// <summary>
        /// Runs no checks of its own, so callers must run CanBuild first and pass the location it
        /// adjusted. Cost, hologram state and room callbacks are applied between BeginCreate and
        /// EndCreate.
        /// </summary>
        public static Entity DoBuildGimmick(OwnerEn owner, EntityTemplate template, PosHead location) {
            EvilBounds bounds = GimmickDimensionRequirement.GetBounds(template, location, true);

            Entity entity = World.BeginCreate(template);

            entity.Owner = owner;
            if(entity.Location != null) {
                entity.Location.location = location;
            }

            Gimmick g = entity.Cmp<Gimmick>();
            if(g != null) {
                // Heading 90 overrides the snapped heading whenever the tile east of the build
                // position is dug.
                if((g.needsCorridor)) {
                    if(TileExtensionsServer.IsDigged(location.Position.ToTile().East)) {
                        entity.Location.Heading = new Heading(90);
                    }
                }
            }

            Room room = Room.Get(location.Position.ToTile());

            BuildCost bcost = entity.Cmp<BuildCost>();
            if(bcost != null) {
                // g may be null here if the template has a BuildCost but no Gimmick. Then no
                // hologram state is set below.
                bcost.Pay(room, g);

                // A positive WorkshopPoints cost starts the gimmick as a hologram and disables any
                // trap on it. Otherwise the gimmick stays built from the start.
                if(bcost.WorkshopPoints > 0) {
                    if(g != null) {
                        g.IsHologram = true;
                    }

                    WorkshopManager.UpdateToolboxesCount(owner);

                    Trap trap = entity.Cmp<Trap>();
                    if(trap != null) {
                        trap.IsEnabled = false;
                    }
                }
            }

            // The library and the room callbacks run here while the entity is still between
            // BeginCreate and EndCreate.
            if(room != null) {
                Library library = room.Entity.Cmp<Library>();
                if(library != null) {
                    library.CheckCopyExtractor(entity);
                }

                foreach(IRoomGimmickBuildCallback c in room.Entity.CmpList<IRoomGimmickBuildCallback>()) {
                    c.OnGimmickBuildPreEndCreate(entity);
                }
            }

            World.EndCreate(entity);

            // recompute costfields, for the case that the new gimmick is an obstacle
            if(room != null) {
                foreach(IRoomGimmickBuildCallback c in room.Entity.CmpList<IRoomGimmickBuildCallback>()) {
                    c.OnGimmickBuildPostEndCreate(entity);
                }
            }

            return entity;
        }

        /// <summary>
        /// RPC entry point. On any CanBuild error the owner gets a popup and nothing is built.
        /// </summary>
        [RPCTarget]
        public static void BuildGimmick(OwnerEn owner, EntityTemplate template, PosHead location) {
            {
                LocaContext error = Gimmick.CanBuild(owner, template, ref location);
                if(error.Valid) {
                    RPopup.Add(owner, error);
                    return;
                }
            }

            Entity entity = DoBuildGimmick(owner, template, location);

            RGodsCamera.StartCameraShake(owner, 0.75f, 0.5f);

            {
                Gimmick g = entity.Cmp<Gimmick>();
                // The client build message is sent for entities that are finished at once, or that
                // have no Gimmick; holograms skip it here.
                if((g == null) || (g.IsHologram == false)) {
                    RGimmickClient.Build(entity);
                }
            }
        }

        #endregion

        #region refund&destroy

        /// <summary>
        /// Only human owners get the cost refunded; the entity is destroyed either way.
        /// </summary>
        public void RefundAndDestroy() {
            {
                if(Entity.Owner.IsHuman()) {
                    BuildCost cost = Entity.Cmp<BuildCost>();
                    if(cost != null) {
                        cost.Refund(true, false, default(Pos));
                    }
                }
            }

            World.Destroy(this);
        }

        #endregion

        #region create&dispose

        /// <summary>
        /// Does nothing when isNewCreated is false.
        /// </summary>
        public void OnEndCreate(bool isNewCreated) {
            if(isNewCreated) {
                // This increment is paired with the Decrement in the IsHologram setter when the
                // build finishes.
                if(IsHologram && (Entity.Combat != null)) {
                    Entity.Combat.Ignored.Increment(this);
                }
                // Both transitions call the same handler, which reads the current Deactivated
                // value to decide whether to register or unregister.
                Deactivated.OnActivated.Register(OnDeactivatedChange);
                Deactivated.OnDeactivated.Register(OnDeactivatedChange);

                if(Entity.Combat != null) {
                    Entity.Combat.Died.Register0(OnDiedOrRevived);
                    Entity.Combat.Revived.Register0(OnDiedOrRevived);

                    if((informPlayerWhenDied)) {
                        Entity.Combat.Died.Register0(InformPlayerOnDiedOrDeactivated);
                    }
                }

                if((informPlayerWhenDeactivated)) {
                    Deactivated.OnActivated.Register0(InformPlayerOnDiedOrDeactivated);
                }

                // The fill manager is marked dirty both here and in Dispose.
                FillManager fm = Entity.GetManager<FillManager>(false);
                if(fm != null) {
                    fm.SetDirty();
                }
            }
        }

        void InformPlayerOnDiedOrDeactivated() {
            NotificationManager notificationManager = NotificationManager.GetInstance(Entity.Owner, false);
            if(notificationManager != null) {
                notificationManager.Notify(NotificationType.TrapExhausted, this.Entity, null, 0);
            }
        }

        void OnDiedOrRevived() {
            WorkshopManager.UpdateToolboxesCount(Entity.Owner);
        }

        /// <summary>
        /// While deactivated, OnAcceptEnemies is registered on Combat; once active again it is
        /// unregistered.
        /// </summary>
        void OnDeactivatedChange() {
            if(Entity.Combat != null) {
                if(Deactivated) {
                    Entity.Combat.OnShouldEnemyAcceptMe.Register(OnAcceptEnemies);
                } else {
                    Entity.Combat.OnShouldEnemyAcceptMe.Unregister(OnAcceptEnemies);
                }
            }
        }

        /// <summary>
        /// Checks Deactivated again, so a handler that is still registered does not veto once the
        /// gimmick is active.
        /// </summary>
        void OnAcceptEnemies(Combat sender, EventManager.Veto veto) {
            if(Deactivated) {
                veto.vetoed = true;
            }
        }

        /// <summary>
        /// Mirrors creation: the owner's toolbox count and the fill manager are refreshed when the
        /// component goes away.
        /// </summary>
        public void Dispose() {
            WorkshopManager.UpdateToolboxesCount(Entity.Owner);

            FillManager fm = Entity.GetManager<FillManager>(false);
            if(fm != null) {
                fm.SetDirty();
            }
        }

        public override string ToString() {
            return (Entity != null ? Entity.ToString() : "???") + ".Gimmick";
        }

        #endregion
    }
}
