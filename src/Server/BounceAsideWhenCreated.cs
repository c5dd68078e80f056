/*
 * Moves a newly created entity once to a free spot inside its drop area, as a brain start
 * activity. OnPush picks the spot, stores it in a synchronised field and applies it. OnPop marks
 * the run as done. Entities that were loaded rather than newly created are marked done in
 * OnEndCreate, so they never bounce again.
 */
using Seltalia.Shared;

namespace Seltalia.Server {
    public class BounceAsideWhenCreated : Activity, IActivityPriorized, IBrainStartActivity, IBrainStartActivityDeactivatable {
        private bool alreadyRan = false;

        [Synch]
        private Pos bounceTargetPosition;
        [Persist]
        public ArcSlice dropArea = ArcSlice.FromCircle(3);

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            if (isNewCreated) {
            }
            else {
                // Loaded entities count as already bounced, so CanBeUsedAsStartActivity returns
                // false for them.
                alreadyRan = true;
            }
        }

        public override void OnPush() {
            base.OnPush();

            PosHead parent = Entity.Location.location;
            Pos newPos = parent.Position;

            // For this owner the free spot is searched with the region's human-player cost field,
            // and the parent position is kept when no region exists there. Every other owner
            // searches with its own cost field.
            if (Entity.Owner == OwnerEn.AIAngryMonster15) {
                Region region = Region.GetRegion(parent.Position);
                if (region != null)
                    newPos = ServerUtils.GetFreeSpot(dropArea, region.CostFieldHumanPlayer, parent);
            }
            else {
                newPos = ServerUtils.GetFreeSpot(dropArea, Entity.Owner, parent);
            }

            ServerUtils.Set(this, ref bounceTargetPosition, newPos);
            Entity.Location.SetPositionEx(bounceTargetPosition, false);
            Thought.Every(2).Stop();
        }

        public override void OnPop() {
            base.OnPop();
            alreadyRan = true;
            ServerUtils.Set(this, ref bounceTargetPosition, Pos.Zero);
        }

        #region IBrainStartActivity

        public bool CanBeUsedAsStartActivity
        {
            get {
                return !alreadyRan;
            }
        }

        #endregion


        #region IActivityPriorized

        public int ActivityPriority 
        {
            get {
                // We want to be at the top so others cannot jump before us
                // e.g. jump into an enemy and bounce out of it means the jump breaks
                return 300;
            }
        }

        #endregion
    }
}
