/*
 * Lets a trap fire its first skill at the nearest sensed target. Its sensor is set up once and
 * triggers a SomeoneEntered thought that brainwashes the brain whenever an entity enters while the
 * gimmick is active. Entities with IgnoreTraps do not trigger it. Perform then waits out the
 * cooldown and any disabled state, filters what is inside the sensor and casts on the nearest
 * target, rechecking each second.
 */
using System;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Implements the logic of a trap. After its cooldown is over, waits until someone was sensed.
    /// </summary>
    [EvilRequireComponent(typeof(SkillMaster))]
    class TrapWaitForEnemiesBrain : Activity, IComponentCreationCallbackLate, IActivityPerform, IActivityPriorized, IBrainStartActivity
    {

        #region IActivityPriorized Members

        public int ActivityPriority
        {
            get { return 25; }
        }
        #endregion

        #region Persist

        [Persist]
        PhxSensor sensor;

        [Persist, Hidden]
        Thought someoneEntered;
        [NonSerialized]
        Skill skill;
        [NonSerialized]
        SkillCooldown skillCooldown;

        [Persist, Description("If true, only if the entity is on the same line or row of tiles with this entity, the trap will trigger.")] bool triggerOnlyLinear;

        [Persist]
        bool triggerOnlyWhenLineOfSight;
        #endregion

        public void OnEndCreateLate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                // Sensor wiring happens only on first creation; the skill and cooldown below are
                // NonSerialized and read again every time.
                sensor.SetParent(this);
                sensor.SetLocationComponent(Entity.Location);
                sensor.SensorEntered.Register(OnSensorEntered);

                sensor.SetEnabledNoEvents();
            }

            // The first skill of the SkillMaster is the one fired; First throws if there is none.
            this.skill = Entity.Cmp<SkillMaster>().Skills.First();
            this.skillCooldown = skill.Entity.Cmp<SkillCooldown>();
        }

        public override void OnPush()
        {
            base.OnPush();

            someoneEntered = Thought.WhenTriggered("SomeoneEntered").DoBrainWash();
        }

        public BrainInstruction Perform()
        {   
            // Waits exactly the remaining cooldown instead of polling.
            if (skillCooldown != null && skillCooldown.CooldownRemaining > 0f)
                return Wait(skillCooldown.CooldownRemaining);

            if (!Entity.Cmp<Trap>().IsEnabled)
                return Wait(1f);

            PhxStimulus nearest = this.FindNearest(sensor.CurrentlyInside.Where(CanCastOn));
            if (nearest == null)
                return Wait(1f);

            skill.ExecuteWithData(Skill.SkillData.FromTarget(nearest.Entity));

            return Wait(1f);
        }
        bool CanCastOn(PhxStimulus stimulus)
        {
            if (triggerOnlyLinear)
            {
                // Passes only on a shared row or column. For example, a trap at (3,5) accepts
                // (3,9) but rejects (4,9).
                SeltaliaAsync.Evil.Tile p = stimulus.Entity.Location.Tile, q = Entity.Location.Tile;
                if (p.X != q.X && p.Z != q.Z)
                    return false;
            }
                
            if (triggerOnlyWhenLineOfSight)
            {
                if (!ServerUtils.HasLineOfSight(Entity, stimulus.Entity.Location.Position))
                    return false;
            }

            Skill.SkillData data = Skill.SkillData.FromTarget(stimulus.Entity);

            // test if can cast
            LocaContext context = skill.CouldPerform(data);

            // A valid LocaContext from CouldPerform is treated as a reason to rule the target out.
            if (context.Valid)
                return false;

            if (!skill.IsAffected(stimulus.Entity))
                return false;

            return true;
        }

        #region Sensor

        void OnSensorEntered(PhxStimulus stimulus)
        {
            // Entities with IgnoreTraps and a deactivated gimmick never wake the brain.
            if (stimulus.Entity.Has<IgnoreTraps>()) return;

            if (Entity.Cmp<Gimmick>().Deactivated)
                return;

            // someoneEntered is set in OnPush, so entries before that are dropped.
            if (someoneEntered.IsValid())
                someoneEntered.Trigger();
        }

        #endregion
    }
}
