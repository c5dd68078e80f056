/*
 * Component that uncovers fog of war around its entity within a buffable radius. It caches the
 * squared half-radius, can follow another entity's location, and destroys itself either after a
 * delay or when the followed entity is destroyed.
 */
using Seltalia.Shared;
namespace Seltalia.Server {
    [AutoAddComponent(typeof(RFogOfWarUncoverClient))]
    public class FogOfWarUncover : IComponent, IComponentCreationCallback, IValidatableObject {
        #region Validate Object Stuff
        public Entity Entity { get; private set; }
        #endregion

        [Persist, Synch]
        float radius = 50;
        /// <summary>
        /// The scanning radius of the fog of war uncoverer
        /// </summary>
        [Buffable]
        public float Radius {
            get { return radius; }
            set {
                if (ServerUtils.Set(this, 61013, ref radius, value)) {
                    // RadiusSqr is the square of half the radius: a radius of 50 gives 25 × 25 =
                    // 625. It is recomputed only when ServerUtils.Set returns true.
                    RadiusSqr = radius / 2 * (radius / 2);
                }
            }
        }

        public float RadiusSqr { get; private set; }

        /// <summary>
        /// The field initializer (and any value not assigned through the Radius setter) bypasses
        /// the recompute, so RadiusSqr is derived here once creation ends.
        /// </summary>
        public void OnEndCreate(bool isNewCreated) {
            RadiusSqr = radius / 2 * (radius / 2);
        }

        /// <summary>
        /// A location with CanNotMove gets only the destroy hook and no movement tracking.
        /// </summary>
        public void FollowEntity(Location loc) {
            LoggingBase<IComponent>.Assert(this, loc != null, "You may only follow entities that have a Location and are not CanNotMove locations...");
            if (loc != null) {
                if (!loc.CanNotMove)
                    loc.OnLocationChanged.Register(OnFollowEntityLocationChanged);
                loc.Entity.OnBeforeDestroyed.Register0(Suicide);
            }
        }

        private void OnFollowEntityLocationChanged(PosHead oldLocation, Entity sender) {
            Entity.Location.SetLocationEx(sender.Location.location);
        }

        /// <summary>
        /// Zero destroys the component immediately; any other value schedules Suicide through the
        /// timed-event updater.
        /// </summary>
        public void DestroyInSeconds(float seconds) {
            if (seconds == 0) {
                Suicide();
            } else {
                Seltalia.Server.AI.Updater.AddTimedEvent(Suicide, seconds);
            }
        }

        void Suicide() {
            LoggingBase<IComponent>.Assert(this, Entity.Owner == OwnerEn.SinglePlayer, "FogOfWarUncover.SetInvalidOwnerNow called but Entity has owner [{0}] (we expected him ho be [SinglePlayer]).", Entity.Owner);
            World.Destroy(this);
        }
    }
}
