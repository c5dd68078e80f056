/*
 * Unit targeting that, when lookAtTarget is set, does three things at casting start: it makes the
 * target the master's animation partner, turns the master toward the target, and keeps turning it
 * on every move of the target. OnEnd clears the partner and removes the move handler.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public abstract class SkillTargetAnyUnitAndLookAt : SkillTargetAnyUnit
    {
        [Persist][Constant]
        private bool lookAtTarget = true;

        public override void OnStartCasting()
        {
            base.OnStartCasting();
            if (lookAtTarget)
            {
                Skill.Master.ServerAnimation.SetCurrentAnimationPartner(Skill.Data.Target, true);
                // The handler follows the target's moves until OnEnd unregisters it.
                Skill.Data.Target.Location.OnLocationChanged.Register0(StillLookAtTarget);
                StillLookAtTarget();
            }
        }

        private void StillLookAtTarget()
        {
            Location mloc = Skill.Master.Location;
            Heading lookAtTargetHeading = (Skill.Data.Target.Location.Position - mloc.Position).ToHeading();
            // Keeps the master's position and replaces only its heading.
            mloc.SetLocationEx(new PosHead(mloc.Position, lookAtTargetHeading), false, false);
        }

        public override void OnEnd()
        {
            base.OnEnd();
            if (lookAtTarget)
            {                
                Skill.Master.ServerAnimation.SetCurrentAnimationPartner(null, false);
            }
            // Unregisters whatever the value of lookAtTarget, but only if the target is still
            // valid.
            if(Skill.Data.Target.IsValid() )
            {
                Skill.Data.Target.Location.OnLocationChanged.Unregister(StillLookAtTarget);
            }
        }
    }
}
