/*
 * A worker carries a downed unit to a hospital bed. The job is created only if some bed of the
 * unit's owner has space and is reachable. The DragMonster activity then walks to the unit, picks
 * the nearest bed with space, drags the unit there, suggests that bed to its HealingBrain and
 * revives it. Stop conditions end the drag when the unit is carried by the evil hand, is alive
 * again, becomes invalid or teleports. OnPop clears the drag animation and the dragged flag.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class DragMonsterJob : JobLocationTarget
    {
        public override Job.CategoryEn Category
        {
            get { return Job.CategoryEn.DragMonster; }
        }

        public static Job Create(Entity u)
        {
            bool anyReachableBed = false;

            // Stops at the first bed that has space and is reachable; without one, null is
            // returned and no job is created.
            foreach (var bed in World.CmpList<HospitalBed>(u.Owner))
                if (bed.HasSpace(u) && u.IsReachable(bed.Entity.Location.Position))
                {
                    anyReachableBed = true;
                    break;
                }

            if (!anyReachableBed) return null;

            DragMonsterJob job = new DragMonsterJob();
            job.Target = u.Location;
            return job;
        }

        public override Activity GetActivity(WorkerBrain worker)
        {
            return worker.Entity.CmpOrAdd<DragMonster>();
        }
    }

    public class DragMonster : JobActivity<DragMonsterJob>, IActivityPerformAll, IBrainDescription
    {
        [Hidden]
        [Persist] private Entity currentlyDragging;

        public override void OnPush()
        {
            base.OnPush();

            Thought.When(TargetPickedUpByEvilHand).Stop();
            Thought.When(TargetDoesNotNeedHelp).Stop();
            // Also checked on the mover every 0.2 seconds, so the walk itself is stopped once the
            // target is alive again.
            Mover.Thought.Every(0.2f).When(TargetDoesNotNeedHelp).Stop();
        }

        public IEnumerable<BrainInstruction> PerformAll()
        {
            Mover.Thought.WhenEvent(Data.Target.OnTeleport).Stop();

            yield return Move(Data.Target.Position);

            Data.Stage = Job.Progress.Working;

            // The bed is chosen only on arrival, among beds with space for the target; if none is
            // found, the activity ends without dragging.
            var bed = this.FindNearest(World.CmpList<HospitalBed>(Entity.Owner).Where(b =>
            {
                return b.HasSpace(Data.Target.Entity);
            }));

            if (bed == null)
                yield break;

            // Checked once now and again every 0.2 seconds, so the drag stops if the chosen bed
            // becomes invalid on the way.
            Thought.StopWhenInvalid(bed);
            Thought.Every(0.2f).StopWhenInvalid(bed);
            
            currentlyDragging = Data.Target.Entity;
            Entity.ServerAnimation.DragMonster(Data.Target.Entity);

            var needsHealing = currentlyDragging.Cmp<NeedsHealingWhenKilled>();
            // The dragged flag is set here and cleared in OnPop, where it is guarded by IsValid
            // because the unit may be gone by then.
            if (needsHealing != null)
                needsHealing.CurrentlyDragged = true;

            yield return Move(bed.Entity.Location.Position);

            var healing = Data.Target.Entity.Cmp<HealingBrain>();

            if (healing != null)
                healing.SuggestedBed = bed;

            Data.Target.Entity.Combat.Revive();

            Data.Stage = Job.Progress.Finished;
        }

        public override void OnPop()
        {
            base.OnPop();
            Entity.ServerAnimation.DragMonster(null);

            if (currentlyDragging.IsValid())
            {
                var needsHealing = currentlyDragging.Cmp<NeedsHealingWhenKilled>();
                if (needsHealing != null)
                    needsHealing.CurrentlyDragged = false;
            }
            currentlyDragging = null;
        }

        private bool TargetPickedUpByEvilHand()
        {
            if (Data == null)
                return false;
            if (!Data.Target.IsValid())
                return true;
            var phc = Data.Target.Entity.Cmp<EvilHandPickup>();
            if (phc == null)
                return false;
            return phc.Carried;
        }

        private bool TargetDoesNotNeedHelp()
        {
            if (Data == null)
                return false;
            if (!Data.Target.IsValid())
                return true;
            return Data.Target.Entity.Combat.Alive;
        }


        public ActivityInfo ActivityInfo
        {
            get
            {
                return new ActivityInfo()
                {
                    ActivityDescription = Loca.activity_drag_monster,
                    ActivityType = ActivityTypeEn.DragMonster
                };
            }
        }
    }
}
