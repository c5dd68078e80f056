/*
 * Executes a skill when entities come near its master or interact with it. A circle sensor that
 * follows the master's location fires on entry. Optional hooks also offer the skill through the
 * evil-interest pickup decision and through interaction. Each path filters candidates: the skill
 * must not be running, and depending on settings the candidate must be alive, human-owned, injured
 * or missing energy. The skill's owner can be switched to the candidate's owner before the skill
 * is executed on it. Dispose disables the sensor.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;
using Enumerable=System.Linq.Enumerable;

namespace Seltalia.Server
{
    /// <summary>
    /// Trigger this (active/passive) skill when something enters the sensor
    /// </summary>
    [EvilRequireComponent(typeof(Location))]
    public class TriggerSkillOnEnterSensor : SkillComponent, IDisposable
    {
        [EditorRadius("1,0,1", Property = "Radius")]
        [NeedsExactType(typeof(PhxCircleSensor))]
        [Persist]
        PhxCircleSensor triggerSensor;
        
        [Persist]
        bool setOwnerToTriggeringUnit;

        [Persist]
        bool onlyAliveUnits = true;

		/// <summary>
		/// Also filters which surrounding units HasAround counts, not only the triggering entity.
		/// </summary>
		[Persist]
        bool onlyHumanPlayer = true;
        
        /// <summary>
        /// Fire skill only if unit has dmg_taken > 0
        /// 0: Disable completely
        /// </summary>
		[Persist]
		float onlyWhenInjuredUnitInRange;

        /// <summary>
        /// Fire skill only if unit has energy_used > 0
        /// 0: Disable completely
        /// </summary>
        [Persist]
        float onlyWhenUnitMissingEnergyInRange;

        /// <summary>
        /// Has effect only when the skill's entity has a Pickup component.
        /// </summary>
        [Persist]
        bool triggerOnEvilInterest;
        
        [Persist]
        bool triggerOnlyOnce;

		[Persist]
        bool triggerOnInteracted;

        [Persist]
        bool useSelfAsTarget;

        public override void OnMasterInitialized()
        {
            // The sensor is parented to this component, follows the master's Location, and is
            // enabled only after the entry handler has been registered.
            triggerSensor.SetParent(this);
            triggerSensor.SetLocationComponent(Skill.Master.Location);
            triggerSensor.SensorEntered.Register(OnSensorEntered);
            triggerSensor.SetEnabled();

            if (triggerOnEvilInterest && Skill.Entity.Pickup != null)
            {
                Skill.Entity.Pickup.OnDecideEvilInterest.Register(OnDecideEvilInterest);
                Skill.Entity.CmpOrAdd<EvilInterestGenerator>().DecideEvilInterestFor.Register(OnDecideEvilInterestFor);
            }
        
			if (triggerOnInteracted)
			{
                LoggingBase<IComponent>.Assert(this, Skill.Master.Has<Interactable>(), "The master {0} of this skill needs to have a component Interactable", Skill.Master);

				Skill.Master.Interactable.InteractedWith.Register1(OnInteracted);
			}
		}

		void OnInteracted(Interactor interactor)
		{
            if (!IsApplicableDirectly(interactor.Entity)) return;

            Log("TriggerSkillOnInteracted: {0}", Skill);

			// With triggerOnlyOnce set, the handler unregisters itself before executing, so later
			// interactions are ignored.
			if (triggerOnlyOnce)
			{
				Skill.Master.Interactable.InteractedWith.Unregister(OnInteracted);
			}

			if (setOwnerToTriggeringUnit)
			{
				Skill.Master.Owner = interactor.Entity.Owner;
			}

			Skill.Execute(useSelfAsTarget ? Skill.Master :  interactor != null ? interactor.Entity : null, Pos.Zero);
        }

        void OnDecideEvilInterestFor(Entity entity, EvilHandPickup.DecideEvilInterest decider)
        {
            // Entities farther than EvilInterestDistance from the master are ignored; nearer
            // applicable ones are registered with their distance and Start as the callback.
            float dist = entity.Location.Position.Distance(Skill.Master.Location.Position);
            if (dist > Constants.Instance.EvilInterestDistance)
            {
                return;
            }
            if (IsApplicableDirectly(entity))
            {
                decider.Register(dist, entity, Start, Skill.Entity);
            }
        }

        void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest decider)
	    {
	        // Gathers stimuli within EvilInterestDistance of Entity, keeps the applicable ones,
	        // and registers the one nearest to the skill entity's position along with its
	        // distance.
	        var candidates = BrainUtils.FindAround<PhxStimulus>(Entity, Constants.Instance.EvilInterestDistance);
	        if (candidates.Count == 0)
	        {
	            return;
	        }
	        Pos myPos = Skill.Entity.Location.Position;
            var solution = candidates.Select(s => s.Entity).Where(IsApplicableDirectly).MinItemAndDistance(e => e.Location.Position.Distance(myPos));
	        if (solution.First != null)
	        {
                decider.Register(solution.Second, solution.First, Start, null);
	        }
	    }

        public void Dispose()
        {
            triggerSensor.SetDisabled();
        }

        void OnSensorEntered(PhxStimulus stimulus) {
            // The sensor path uses IsApplicable, whose injury and energy filters look at the
            // surroundings rather than at the entering entity itself.
            if (!IsApplicable(stimulus.Entity)) return;

            Start(stimulus.Entity);
        }

        void Start(Entity entity)
        {
            if (setOwnerToTriggeringUnit) {
                Skill.Master.Owner = entity.Owner;
            }
            Skill.Execute(entity, Pos.Zero);
        }

        /// <summary>
        /// Unlike IsApplicableDirectly, this accepts the skill's own entity and checks surrounding
        /// units for the injury and energy filters. Example: with onlyWhenInjuredUnitInRange at 4,
        /// the check passes when any Combat within 4 has DamageTaken above 0.
        /// </summary>
        private bool IsApplicable(Entity entity) {
            if (entity == null) return false;
            if (Skill.Running) return false;

            if (onlyAliveUnits && !Combat.IsAlive(entity)) return false;
            if (onlyHumanPlayer && !entity.Owner.IsHuman()) return false;

            if (!HasAround<Combat>(onlyWhenInjuredUnitInRange, c => c.DamageTaken > 0)) return false;
            if (!HasAround<Energy>(onlyWhenUnitMissingEnergyInRange, c => c.EnergyUsed > 0)) return false;

            return true;
        }

        bool IsApplicableDirectly(Entity entity)
        {
            if (entity == null || entity == Skill.Entity) return false;
            if (Skill.Running) return false;
            if (onlyAliveUnits && !Combat.IsAlive(entity)) return false;
            if (onlyHumanPlayer && !entity.Owner.IsHuman()) return false;

            // A positive range here only switches the filter on; the value itself is not used, and
            // the candidate entity must be injured.
            if (onlyWhenInjuredUnitInRange > 0)
            {
                if (entity.Combat == null || entity.Combat.DamageTaken == 0) return false;
            }

            if (onlyWhenUnitMissingEnergyInRange > 0)
            {
                if (entity.Energy == null || entity.Energy.EnergyUsed == 0) return false;
            }

            return true;
        }
        
        private bool HasAround<T>(float range, Func<T, bool> predicate) where T : IComponent {
            // A range of zero or less disables the filter by reporting a match.
            if (range <= 0) return true;
            var list = BrainUtils.FindAround<T>(Entity, range);

            foreach (var c in list) {
                if (onlyHumanPlayer && !c.Entity.Owner.IsHuman())
                    continue;

                if (predicate(c))
                    return true;
            }
            return false;
        }
    }
}
