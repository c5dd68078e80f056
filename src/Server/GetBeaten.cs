/*
 * Decides whether a unit may be beaten and applies a scare. Scare knocks the unit back from the
 * scarer, downgrades a job in progress to partial and starts a cooldown that CanBeBeaten checks.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class GetBeaten : IComponent, IValidatableObject
	{
        [Persist, Hidden]
        private float noBeatupUntil;

		public Entity Entity { get; private set; }

        public void Scare(Entity scarer)
        {
            var wc = Entity.Cmp<WorkerBrain>();
            // Only stages strictly between Unstarted and Finished are set to Partial.
            if (wc != null && wc.Data != null && wc.Data.Stage < Job.Progress.Finished && wc.Data.Stage > Job.Progress.Unstarted)
            {
                wc.Data.Stage = Job.Progress.Partial;
            }
            Entity.Cmp<ServerNavAgent>().Knockback(scarer.Location.Position, 10.0f, 0.0f);
            noBeatupUntil = AI.Time + Constants.Instance.BeatUpMinTimeUntilNextBeating;
        }

        public bool CanBeBeaten
        {
            get
            {
                // Cooldown set by the last Scare; noBeatupUntil is persisted.
                if (AI.Time <= noBeatupUntil)
                    return false;

                if (Entity.Combat.Stunned || !Entity.Combat.Alive)
                    return false;

                var evilHandCarriedBrain = this.Entity.Cmp<EvilHandCarriedBrain>();
                if (evilHandCarriedBrain != null && evilHandCarriedBrain.Running)
                {
                    return false;
                }

                var praiseTheLordBrain = this.Entity.Cmp<PraiseTheLord>();
                if(praiseTheLordBrain != null && praiseTheLordBrain.Running)
                {
                    return false;
                }

                var wc = this.Entity.Cmp<WorkerBrain>();
                // A unit with no worker brain or no job is beatable; a unit with a job is beatable
                // only in the GoldDig or BrewBeer category.
                if (wc == null || wc.Data == null || wc.Data.Category == Job.CategoryEn.GoldDig || wc.Data.Category == Job.CategoryEn.BrewBeer)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
