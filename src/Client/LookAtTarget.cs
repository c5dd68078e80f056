/*
 * Turns an object about the vertical axis toward either a target transform or a fixed heading,
 * limited by maxSpeed. It switches itself off when there is nothing to face or when its object is
 * picked up. LookAt and LookAtDirection each set one goal and clear the other, and both enable the
 * component only for a usable goal. Rotation runs from the culled update while visible and from
 * the plain update while not, so the object keeps turning either way.
 */
using UnityEngine;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [UpdateSpread(50)]
    public class LookAtTarget : EvilBehaviour, IEvilUpdateCulled, IEvilUpdate
    {
        [SynchFrom((ushort)5648, Synced = false)]
        private float maxSpeed = 3.5f;

        private Transform target;
        private EvilHandPickupClient pickup;
        private bool isVisible;
        /// <summary>
        /// Time of the last rotation step. Each step turns by the time elapsed since then, so
        /// spread or skipped updates still turn the right total.
        /// </summary>
        private float lastUpdate;
        private Heading direction = Heading.Invalid;

        void IEvilUpdateCulled.BecameVisible()
        {
            isVisible = true;
        }

        void IEvilUpdateCulled.BecameInvisible()
        {
            isVisible = false;
        }

        void IEvilUpdate.EvilUpdate()
        {
            if (!isVisible)
                UpdateRotation();
        }

        void IEvilUpdateCulled.EvilUpdateCulled()
        {
            UpdateRotation();
        }

        public bool IsLookingAtSomething { get { return enabled; } }

        public Heading CurrentTargetHeading
        {
            get
            {
                // A live target takes precedence over the stored heading.
                if (target != null)
                    return (target.position - transform.position).ToPos().ToHeading();
                else
                    return direction;
            }
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();

            if (target == null && !direction.IsValid)
                enabled = false;
        }

        protected override void EvilStart()
        {
            base.EvilStart();

            pickup = GetComponent<EvilHandPickupClient>();
            lastUpdate = Time.time;
        }

        [RPCTarget]
        public void LookAt(Transform target)
        {
            this.target = target;
            direction = Heading.Invalid;
            // Uses Unity's implicit bool, so a null or destroyed target disables the component.
            // Resetting lastUpdate keeps time spent disabled out of the first step.
            enabled = target;
            lastUpdate = Time.time;
        }

        [RPCTarget]
        public void LookAtDirection(Heading direction)
        {
            target = null;
            this.direction = direction;
            enabled = direction.IsValid;
            lastUpdate = Time.time;
        }

        private void UpdateRotation()
        {
            var deltaTime = Time.time - lastUpdate;
            lastUpdate = Time.time;

            if (pickup != null && pickup.IsPickedUp)
            {
                enabled = false;
                return;
            }

            if (target == null && !direction.IsValid)
            {
                enabled = false;
                return;
            }

            var oldHeading = transform.forward.ToPos().ToHeading();
            var newHeading = ClientNavAgent.RotateTowards(oldHeading, CurrentTargetHeading, deltaTime, maxSpeed);

            var lookDirection = MathEx.Rotate(Pos.Forward, newHeading).ToVector3Zero();
            transform.rotation = Quaternion.LookRotation(lookDirection, Vector3.up);
        }
    }
}
