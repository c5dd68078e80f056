/*
 * Moves a unit to a commanded target with a formation offset and speed factor. PerformAll first
 * waits out any stun. It then keeps issuing fresh Mover requests until one reports success, so a
 * move ending in any other status is retried. A thought checks every second whether the unit
 * barely moved while an attackable close-combat enemy is near, and stops the activity then. With
 * Attack set, a fight transition is installed in OnPush and removed in OnPop.
 */
using Seltalia.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Seltalia.Server
{
    //--------------------------------------------------------------------------
    public class RtsPuppetMove : ActivityData<RtsPuppetMove.MovementData>, IActivityPerformAll
    {
        public class MovementData
        {
            public Pos Target;
            public Pos FormationOffset;
            public bool Attack;
            public float FormationSpeedFactor = 1f;
        }
        [Persist, Hidden] private Pos lastSignificantMovementPos;
        [Hidden, Persist] Mover.MovementData movementData;

        //----------------------------------------------------------------------
        public override void OnPush()
        {
            base.OnPush();
            Thought.Every(1f).When(NoSignificantMovement).Stop();
            Entity.Brain.AddStunHandler(this);
            // Clearing this forces PerformAll to issue a new request even if the previous run
            // ended in success.
            movementData = null;
            // Baseline for the first NoSignificantMovement check.
            lastSignificantMovementPos = Entity.Location.Position;
            if (Data.Attack)
                Entity.Fight.InstallFightTransition(this, false);
        }

        //----------------------------------------------------------------------
        public IEnumerable<BrainInstruction> PerformAll()
        {
            if (Combat != null && Combat.Stunned)
                yield return WaitEvent(Combat.Stunned.OnDeactivated);

            // Each retry builds a new request from Data, so a failed or aborted attempt leaves no
            // state behind.
            while (movementData == null || movementData.Status != Mover.Status.Success)
            {
                movementData = new Mover.MovementData()
                {
                    Target = new PosHead(Data.Target, Heading.Identity),
                    FormationOffset = Data.FormationOffset,
                    FormationSpeedFactor = Data.FormationSpeedFactor
                };
                yield return Wait(Mover, movementData, BrainAbortAction.Abort);
            }
        }

        //----------------------------------------------------------------------
        public override void OnPop()
        {
            base.OnPop();
            if (Combat != null)   // needs combat for we might break a target.
                Combat.LeaveFightWithEveryone();
            Entity.Brain.RemoveStunHandler(this);
            if (Data.Attack)
                Entity.Fight.UninstallFightTransition();
        }

        //----------------------------------------------------------------------
        private bool NoSignificantMovement()
        {
            var currentPosition = Entity.Location.Position;
            // Stops only with an attackable close-combat enemy present and less movement than
            // MaxSpeed/10 since the last check; MaxSpeed 5 means under 0.5 units. Otherwise the
            // baseline is refreshed.
            if (Combat != null && Combat.CloseCombatEnemies.Any(c => Combat.CanAttack(c)) && currentPosition.InRange(lastSignificantMovementPos, Entity.Cmp<Mover>().MaxSpeed / 10))
                return true;
            lastSignificantMovementPos = currentPosition;
            return false;
        }
    }

}
