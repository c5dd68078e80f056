/*
 * Holds an entity's server-side position and heading, keeps a synced copy for clients and raises
 * movement events. Each setter writes _location, may copy it into synchedLocation and mark that
 * dirty, and may raise OnTeleport or OnHeadingTeleport. It then calls HandleOnLocationChanged.
 * After initialization, that method raises OnLocationChanged, and also the entity's
 * OnRegionChanged and OnTileChanged when the region or tile differs. OnEndCreate pushes the final
 * location to clients.
 */
using System;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace Seltalia.Server {
    public class Location : IMonsterUpgraded, IComponent, IComponentCreationCallback, IComponentPriorized, IValidatableObject {
        #region construction

        public Entity Entity { get; private set; }

        public ComponentCreationPriority ConstructionPriority {
            get {
                return ComponentCreationPriority.Location;
            }
        }

        #endregion

        #region events

        public EventRegistrar<Action<Entity>, Entity> OnTeleport {
            get {
                return new EventRegistrar<Action<Entity>, Entity>(this, "OnTeleport");
            }
        }

        public EventRegistrar OnHeadingTeleport {
            get {
                return new EventRegistrar(this, "OnHeadingTeleport");
            }
        }

        public delegate void OnLocationChangedFn(PosHead oldLocation, Entity sender);

        public EventRegistrar<OnLocationChangedFn, PosHead, Entity> OnLocationChanged {
            get {
                return new EventRegistrar<OnLocationChangedFn, PosHead, Entity>(this, "OnLocationChanged");
            }
        }

        public delegate void OnTileChangedFn(Tile oldTile);

        public EventRegistrar<OnTileChangedFn, Tile> OnTileChanged {
            get {
                return new EventRegistrar<OnTileChangedFn, Tile>(this, "OnTileChanged");
            }
        }

        #endregion

        #region can not move

        public bool CanNotMove {
            get {
                return canNotMove;
            }
        }

        [Constant]
        [Synch]
        [Persist]
        [Description("The unit is incapable of moving and rotating. This is an optimization hint, not an enforcement.")]
        bool canNotMove;

        #endregion

        #region properties

        [ExpectedSceneChanged]
        [Persist]
        PosHead _location;

        /// <summary>
        /// The copy sent to clients. It is not serialized and is refreshed only by SynchToClient,
        /// so it lags _location after SetLocationEx with synchToClient false.
        /// </summary>
        [System.NonSerialized]
        [Synch]
        PosHead synchedLocation;

        #endregion

        #region interface

        public PosHead location {
            get {
                return _location;
            }
            // Goes through the full path with the region check, teleport event and client sync;
            // SetLocationEx can suppress the event or the sync.
            set {
                SetLocationEx(value, true, true);
            }
        }

        public Pos Position {
            get {
                return _location.Position;
            }
            // Unlike SetLocationEx, this has no region check and always syncs. OnTeleport fires
            // only when the position actually changed.
            set {
                LoggingBase<IComponent>.Assert(this, Entity.IsInitialized(this) == false || (CanNotMove == false) || (value == Position),
                       "You can not set the position of a CanNotMove-Location after EndCreate.");

                PosHead oldLocation = _location;

                _location.Position = value;

                SynchToClient();

                if(oldLocation.Position != value) {
                    OnTeleport.Raise(Entity);
                }

                HandleOnLocationChanged(oldLocation, _location);
            }
        }

        public Heading Heading {
            get {
                return _location.Heading;
            }
            set {
                LoggingBase<IComponent>.Assert(this, Entity.IsInitialized(this) == false || (CanNotMove == false) || (value == Heading), "You can not set the heading of a CanNotMove-Location after EndCreate.");

                PosHead oldLocation = _location;

                _location.Heading = value;

                SynchToClient();

                if(oldLocation.Heading != value) {
                    OnHeadingTeleport.Raise();
                }

                HandleOnLocationChanged(oldLocation, _location);
            }
        }

        public Tile Tile {
            get {
                return Position.ToTile();
            }
            // Moves to the tile centre, so any offset within the tile is lost.
            set {
                Position = value.Center;
            }
        }

        /// <summary>
        /// Keeps the current heading and changes only the position.
        /// </summary>
        public void SetPositionEx(Pos position, bool raiseOnTeleport = true, bool synchToClient = true) {
            SetLocationEx(new PosHead(position, _location.Heading), raiseOnTeleport, synchToClient);
        }

        public void SetLocationEx(PosHead location, bool raiseOnTeleport = true, bool synchToClient = true) {
            LoggingBase<IComponent>.Assert(this, !float.IsNaN(location.Position.X) && !float.IsNaN(location.Position.Z), "Location: position contains NaN!");
            LoggingBase<IComponent>.Assert(this, Entity.IsInitialized(this) == false || (CanNotMove == false) || (location.Position == Position),
                   "You can not set the position of a CanNotMove-Location after EndCreate.");

            // A position outside every region asserts and returns early, so nothing is changed,
            // synced or raised.
            Region region = Region.GetRegion(location.Position);

            LoggingBase<IComponent>.Assert(region != null, "location must be inside of a region: {0}; location: {1}", Entity, location.Position);

            if(region == null) {
                return;
            }

            PosHead oldLocation = _location;

            _location = location;

            if(synchToClient) {
                SynchToClient();
            }

            // The whole PosHead is compared, so a change of heading alone also raises OnTeleport.
            if(raiseOnTeleport && (oldLocation != location)) {
                OnTeleport.Raise(Entity);
            }

            HandleOnLocationChanged(oldLocation, _location);
        }

        void HandleOnLocationChanged(PosHead oldLocation, PosHead newLocation) {
            // Before the entity is initialized, location changes raise no change events.
            if(Entity.IsInitialized(this) == false) {
                return;
            }

            if(oldLocation == newLocation) {
                return;
            }

            // OnLocationChanged receives the old location and is raised before the region and tile
            // events.
            OnLocationChanged.Raise(oldLocation, Entity);

            {
                Region oldRegion = Region.GetRegion(oldLocation.Position);
                Region newRegion = Region.GetRegion(newLocation.Position);

                // Regions are compared by reference.
                if(ReferenceEquals(oldRegion, newRegion) == false) {
                    Entity.OnRegionChanged.Raise(oldRegion);
                }
            }

            {
                Tile oldTile = oldLocation.Position.ToTile();
                Tile newTile = newLocation.Position.ToTile();

                if(oldTile != newTile) {
                    OnTileChanged.Raise(oldTile);
                }
            }
        }

        /// <summary>
        /// Sends location, the public property, which reads _location.
        /// </summary>
        public void SynchToClient() {
            synchedLocation = location;

            Dirty_Location.SynchedLocation(this, synchedLocation);
        }

        #endregion

        #region create

        public void OnEndCreate(bool isNewCreated) {
            SynchToClient();
        }

        #endregion

        #region string

        public override string ToString() {
            return (Entity != null ? Entity.ToString() : "<null>") + ".Location";
        }

        #endregion

        #region upgradeable

        /// <summary>
        /// Copies position and heading together, and only if the upgraded entity has a Location.
        /// </summary>
        public void UpgradeMonsterTo(Entity e) {
            if(e.Location != null) {
                e.Location.location = location;
            }
        }

        #endregion

        #region debug

        /// <summary>
        /// Requires exact equality of position and heading, so a small offset or a different
        /// heading does not count.
        /// </summary>
        public Teleport IsStandingOnTeleport() {
            foreach(Teleport tele in World.CmpList<Teleport>()) {
                PosHead ph = tele.Entity.Location.location;
                if(ph == location) {
                    return tele;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies only the position to the physics body, if there is one; the heading is not
        /// copied.
        /// </summary>
        [ServerContextMenu]
        void SynchPositionToFarseer() {
            if(Entity.Body != null) {
                Entity.Body.Position = Position;
            }
        }

        #endregion
    }
}
