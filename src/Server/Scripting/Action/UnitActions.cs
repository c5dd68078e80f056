/*
 * Script actions that act on units and other entities: orders, buffs, kills, revives, removal,
 * spawning and brain settings. Most of them read an EntityVariable through the running
 * ScriptActivity and then call into the entity's components (Combat, Puppet, Brain, Location,
 * ServerAnimation). The spawn actions and GiveBuffToUnit build entities between World.BeginCreate
 * and World.EndCreate, configuring owner, location or buff target in between. They can store the
 * new entity back into a non-constant script variable. Actions that change brain components call
 * Brain.CheckBrain afterwards. WaitUntilNoOrders is the only multi-instruction action; it keeps
 * returning a wait while the unit is busy.
 */
namespace Seltalia.Server.Scripting.Action
{
    using System.ComponentModel;

    using Seltalia.Shared;

    /// <summary>
    /// Give a buff to an unit
    /// </summary>
    [Category("Unit")]
    public class GiveBuffToUnit : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private EntityVariable target;

        [Persist]
        [NoAllowNull]
        [EvilRequireComponent(typeof(Buff))]
        private EntityTemplate buff;

        [Persist]
        [NoConstant]
        private EntityVariable createdBuffVariable;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            // Creation is bracketed by BeginCreate and EndCreate. The output variable and the
            // buff's target are both set in between, so they are in place before EndCreate
            // completes the buff.
            var buff = World.BeginCreate(this.buff);
            // A constant variable cannot be written, so the new buff is stored only when the
            // variable is not constant.
            if (!this.createdBuffVariable.IsConstant)
            {
                this.createdBuffVariable.SetValue(parent, buff);
            }

            // The target is resolved at perform time. The attribute on the buff field requires a
            // Buff component on the template, which this Cmp call relies on.
            buff.Cmp<Buff>().AddTarget(this.target.GetValue(parent));

            World.EndCreate(buff);
        }
    }

    /// <summary>Give an order to a particular unit.</summary>
    [Category("Unit")]
    public class GiveOrderToUnit : ScriptActionImmediate
    {
        private ScriptActivity parent;

        [Persist]
        [NoAllowNull]
        private EntityVariable unit;

        [Persist]
        [NoAllowNull]
        private IUnitOrder order;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            this.parent = parent;
            var unitRef = this.unit.GetValue(parent);
            // Only units that Combat.IsAlive accepts receive the order; any other unit is logged
            // and skipped, so its order never runs.
            if (Combat.IsAlive(unitRef))
            {
                this.order.Perform(unitRef, parent);
            }
            else
            {
                parent.Log("Supress order {0} to dead unit {1}.", this.order, unitRef);
            }
        }
    }

    /// <summary>
    /// Waits until the unit is idle again (i.e. does not have any more orders)
    /// </summary>
    [Category("Unit")]
    [global::Description("Waits until the unit does not have any orders anymore (or is dead).")]
    public class WaitUntilNoOrders : ScriptActionMultiInstructions
    {
        [Persist]
        [NoAllowNull]
        private EntityVariable unit;

        /// <inheritdoc/>
        public override BrainInstruction Perform(ScriptActivity parent, ref object dataObj)
        {
            // Each call re-reads the variable. It returns null instead of a wait instruction in
            // three cases: an invalid unit, a dead unit, or an idle puppet.
            var unitRef = this.unit.GetValue(parent);
            if (!unitRef.IsValid())
            {
                return null;
            }

            var combat = unitRef.Combat;
            // A unit without a Combat component is not treated as dead here and falls through to
            // the order check.
            if (combat != null && !combat.Alive)
            {
                return null;
            }

            var puppet = unitRef.Puppet;
            // Both Running and HasOrders must be false to stop waiting. Either flag alone keeps
            // returning parent.Wait().
            if (!puppet.Running && !puppet.HasOrders)
            {
                return null;
            }

            return parent.Wait();
        }
    }

    /// <summary>
    /// Kills an unit (it can't decide its death)
    /// </summary>
    [Category("Unit")]
    public class KillUnit : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        [EvilRequireComponent(typeof(Combat))]
        private EntityVariable unit;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var unitRef = this.unit.GetValue(parent);
            // An invalid reference only produces a warning, and Combat is not touched in that
            // case.
            if (!unitRef.IsValid())
            {
                LoggingBase<Seltalia.Server.IComponent>.Warn(parent, "Trying to kill an invalid entity");
                return;
            }

            unitRef.Combat.Kill();
        }
    }

    /// <summary>
    /// Removes an unit and cleans up everything
    /// </summary>
    [Category("Unit")]
    public class RemoveUnit : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private EntityVariable unit;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var unitRef = this.unit.GetValue(parent);
            // Entities without a Unit component are left alone, unlike RemoveEntity, which
            // destroys any non-null entity.
            if (unitRef != null && unitRef.Has<Unit>())
            {
                World.Destroy(unitRef);
            }
        }
    }

    /// <summary>
    /// Sets location of an entity
    /// </summary>
    [Category("Unit")]
    public class SetUnitLocation : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        [EvilRequireComponent(typeof(Unit))]
        [EvilRequireComponent(typeof(Location))]
        private EntityVariable unit;

        [Persist]
        [NoAllowNull]
        private Location target;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var entity = this.unit.GetValue(parent);
            // Only the location value is copied from target; Heading is not changed, unlike in
            // SpawnUnit.
            entity.Location.location = this.target.location;
            // A nav agent, when present, is stopped after the jump. Entities without one just get
            // the new location.
            var agent = entity.Cmp<ServerNavAgent>();
            if (agent != null)
            {
                agent.StopMoving();
            }
        }
    }

    /// <summary>
    /// Spawns an entity
    /// </summary>
    [Category("Misc")]
    public class SpawnTemplate : ScriptActionImmediate
    {
        [Persist]
        [NoSceneTemplates]
        [NoAllowNull]
        private EntityTemplate template;

        [Persist]
        private OwnerEn owner;

        [Persist]
        [NoAllowNull]
        private EntityVariable location;

        [Persist]
        [NoConstant]
        [AllowNull]
        private EntityVariable spawnedEntityVariable;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            // A missing template is reported as an error and nothing is created.
            if (this.template == null)
            {
                LoggingBase<Seltalia.Server.IComponent>.Error(parent, "SpawnTemplate: temlate is not set");
                return;
            }

            var newEntity = World.BeginCreate(this.template);
            // Owner and location are set before EndCreate, so the entity is complete when its
            // creation finishes.
            newEntity.Owner = this.owner;
            var targetLocationComponent = newEntity.Location;
            LoggingBase<Seltalia.Server.IComponent>.Assert(parent, targetLocationComponent != null, "SpawnTemplate: temlate has no Location component");
            LoggingBase<Seltalia.Server.IComponent>.Assert(parent, this.location != null, "SpawnTemplate: location is null");
            // The asserts above report problems but do not return. These null checks decide
            // whether the position is copied, and the entity is still created when either check
            // fails, with its location left unchanged.
            if (targetLocationComponent != null && this.location != null)
            {
                // Only the location field of the source entity's Location component is copied; its
                // heading is not.
                var sourceLocationComponent = this.location.GetCmp<Location>(parent);
                LoggingBase<Seltalia.Server.IComponent>.Assert(parent, sourceLocationComponent != null, "SpawnTemplate: Entity in variable location is null or has no Location component: {0}", this.location);
                if (sourceLocationComponent != null)
                {
                    targetLocationComponent.location = sourceLocationComponent.location;
                }
            }

            World.EndCreate(newEntity);

            // The variable is written after EndCreate, so it receives the fully created entity.
            if (this.spawnedEntityVariable != null && !this.spawnedEntityVariable.IsConstant)
            {
                this.spawnedEntityVariable.SetValue(parent, newEntity);
            }
        }
    }

    /// <summary>
    /// Removed an entity instantly
    /// </summary>
    [Category("Misc")]
    public class RemoveEntity : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private EntityVariable unit;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var unitRef = this.unit.GetValue(parent);
            // Any non-null entity is destroyed, whatever components it has.
            if (unitRef != null)
            {
                World.Destroy(unitRef);
            }
        }
    }

    /// <summary>
    /// Spawn an unit
    /// </summary>
    [Category("Unit")]
    public class SpawnUnit : ScriptActionImmediate
    {
       [Persist]
       [NoAllowNull]
       [EvilRequireComponent(typeof(Unit))]
       [NoSceneTemplates]
       private EntityTemplate template;

       [Persist]
       private OwnerEn owner;

       [Persist]
       [NoAllowNull]
       private Location location;

       [Persist]
       [NoConstant]
       [AllowNull]
       private EntityVariable spawnedUnitVariable;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            if (this.template == null)
            {
                LoggingBase<Seltalia.Server.IComponent>.Error(parent, "SpawnUnit temlate is not set");
                return;
            }

            var newEntity = World.BeginCreate(this.template);
            newEntity.Owner = this.owner;
            var locationComponent = newEntity.Location;
            // Both location and heading come from the persisted Location. Without a Location
            // component on the new entity, or with a null field, both keep the values they had
            // after BeginCreate.
            if (locationComponent != null && this.location != null)
            {
                locationComponent.location = this.location.location;
                locationComponent.Heading = this.location.Heading;
            }

            World.EndCreate(newEntity);
            if (this.spawnedUnitVariable != null && !this.spawnedUnitVariable.IsConstant)
            {
                this.spawnedUnitVariable.SetValue(parent, newEntity);
            }
        }
    }

    /// <summary>
    /// Spawns an unit
    /// </summary>
    [Category("Unit")]
    public class SpawnUnitAtPos : ScriptActionImmediate
    {
        [Persist]
        [NoSceneTemplates]
        [EvilRequireComponent(typeof(Unit))]
        [NoAllowNull]
        private EntityTemplate template;

        [Persist]
        private OwnerEn owner;

        [Persist]
        [NoAllowNull]
        private PosVariable location;

        [Persist]
        [NoConstant]
        [AllowNull]
        private EntityVariable spawnedUnitVariable;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var newEntity = World.BeginCreate(this.template);
            newEntity.Owner = this.owner;
            var locationComponent = newEntity.Location;
            if (locationComponent != null && this.location != null)
            {
                // Only the position is set, from the PosVariable read at perform time; heading is
                // not touched.
                locationComponent.Position = this.location.GetValue(parent);
            }

            World.EndCreate(newEntity);
            if (this.spawnedUnitVariable != null && !this.spawnedUnitVariable.IsConstant)
            {
                this.spawnedUnitVariable.SetValue(parent, newEntity);
            }
        }
    }

    /// <summary>
    /// Revives an unit
    /// </summary>
    [Category("Unit")]
    public class ReviveUnit : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private EntityVariable target;

        /// <summary>
        /// Passed unchanged to Combat.Revive. The default of 100 is a full-health revive, according
        /// to the field's own comment.
        /// </summary>
        [Persist]
        private float withHealthPercent = 100;        // revive him with this percentage of health

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var unit = this.target.GetValue(parent);
            // Units that are alive or that lack a Combat component are left as they are, so
            // reviving an already revived unit has no further effect.
            if (unit != null && unit.Combat != null && unit.Combat.IsDead())
            {
                unit.Combat.Revive(this.withHealthPercent);
            }
        }
    }

    /// <summary>
    /// Can set a position as target for a unit. Unit will walk to the position and stay close to it.
    /// </summary>
    [Category("Unit")]
    [global::Description("Set a position as target for an unit. This unit will keep walking to the position (when its not in combat) and stay close to the position.")]
    public class SetUnitTargetPosition : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        [EvilRequireComponent(typeof(Unit))]        // the target unit
        private EntityVariable targetUnit;

        [Persist]
        [NoAllowNull]
        private Location targetLocation;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            // Each failed precondition is reported through Fail and stops the action before the
            // unit is changed.
            if (this.targetUnit == null)
            {
                LoggingBase<Seltalia.Server.IComponent>.Fail(parent, "targetUnit not set.");
                return;
            }

            var unit = this.targetUnit.GetValue(parent);
            if (!unit.IsValid())
            {
                LoggingBase<Seltalia.Server.IComponent>.Fail(parent, "TargetUnit '{0}' not valid!", unit);
                return;
            }

            if (unit.Brain == null)
            {
                LoggingBase<Seltalia.Server.IComponent>.Fail(parent, "TargetUnit '{0}' has no brain, can't use SetUnitTargetPosition!", unit);
                return;
            }

            // A null location falls back to Pos.Zero.
            var pos = this.targetLocation == null ? Pos.Zero : this.targetLocation.Position;
            // MoveToPositionBrain is added on first use, and later calls only replace its target
            // position. CheckBrain runs after the position has been stored.
            unit.CmpOrAdd<MoveToPositionBrain>().TargetPosition = pos;
            unit.Brain.CheckBrain();
        }
    }

    /// <summary>
    /// Makes an Entity a Guard for another entiy
    /// </summary>
    [Category("Unit")]
    [global::Description("Makes a unit a guard of another Entity")]
    public class MakeUnitAGuard : ScriptActionImmediate
    {
        [Persist]                                      
        [NoAllowNull]
        [EvilRequireComponent(typeof(Combat))]      // the source unit
        private EntityVariable targetUnit;

        [Persist]
        [NoAllowNull]
        [EvilRequireComponent(typeof(Guarded.IGuardedReciver))]      // the target unit
        private EntityVariable entityToGuard;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            if (this.targetUnit == null)
            {
                LoggingBase<Seltalia.Server.IComponent>.Fail(parent, "targetUnit not set.");
                return;
            }

            var unit = this.targetUnit.GetValue(parent);
            if (!unit.IsValid())
            {
                LoggingBase<Seltalia.Server.IComponent>.Fail(parent, "TargetUnit '{0}' not valid!", unit);
                return;
            }

            var entity = this.entityToGuard.GetValue(parent);
            if (!entity.IsValid())
            {
                LoggingBase<Seltalia.Server.IComponent>.Fail(parent, "EntityToGuard '{0}' not valid!", entity);
                return;
            }

            // A unit without Combat triggers the assert. A dead unit is skipped without a message,
            // so only living combatants are added as guards.
            LoggingBase<Seltalia.Server.IComponent>.Assert(parent, unit.Combat != null, "TargetUnit '{0}' has no combat!", unit);
            if (Combat.IsAlive(unit))
            {
                // Guarded is added to the guarded entity on demand, and the guard is registered
                // through its Combat component.
                entity.CmpOrAdd<Guarded>().AddGuard(unit.Combat);
            }
        }
    }

    /// <summary>
    /// Call this script function to stop a unit from consuming any focus points
    /// </summary>
    [Category("Unit")]
    [global::Description("The target unit will cost no focus points anymore.")]
    public class NoFocusPoints : ScriptActionImmediate
    {
        [Persist]
        [NoAllowNull]
        private EntityVariable targetUnit;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var unit = this.targetUnit.GetValue(parent);
            // A null unit and a unit without HiringInfo both end the action silently.
            var hinfo = unit == null ? null : unit.Cmp<HiringInfo>();
            if (hinfo == null)
            {
                return;
            }

            // This action only sets the value to zero and never restores it.
            hinfo.FocusPoints = 0;
        }
    }

    /// <summary>
    /// Activates or deactivates an unit that has a DoNothingDeactivatable and a ServerAnimation component
    /// </summary>
    [Category("Unit")]
    [global::Description("Can activate or deactivate a target unit that has the DoNothingDeactivatable.")]
    public class ActivateUnitWithDoNothingBrain : ScriptActionImmediate
    {
        [Persist]
        [EvilRequireComponent(typeof(DoNothingDeactivatable))]
        private EntityVariable entity;

        [Persist]
        private bool activate = true;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var entityRef = this.entity.GetValue(parent);
            if (entityRef.IsValid())
            {
                // The flag is inverted: activate true writes DoNothing = false, and activate false
                // writes true. The component is added if it is missing, and the brain is
                // re-checked afterwards.
                entityRef.CmpOrAdd<DoNothingDeactivatable>().DoNothing = !this.activate;
                entityRef.Brain.CheckBrain();
            }
            else
            {
                // An invalid entity only reaches this assertion, and no component is added.
                parent.Assert(false, "Need valid entity {0}", this.entity);
            }
        }
    }

    /// <summary>
    /// Sets a unit to look at a certain position or unit (if target is null, it will reset look at)
    /// </summary>
    [Category("Unit")]
    [global::Description("Force-set the position a unit looks at (until told otherwise).")]
    public class SetLookAtPosition : ScriptActionImmediate
    {
        [Persist]
        [EvilRequireComponent(typeof(DoNothingDeactivatable))]
        private EntityVariable entity;

        [Persist]
        [AllowNull]
        private EntityVariable targetToLookAt;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var entityRef = this.entity.GetValue(parent);
            // An invalid entity and one without ServerAnimation are both warned about and skipped.
            if (!entityRef.IsValid() || entityRef.ServerAnimation == null)
            {
                LoggingBase<Seltalia.Server.IComponent>.Warn("Entity {0} can not execute SetLookAtPosition as it does not have a ServerAnimation component", entityRef);
                return;
            }

            // A null targetToLookAt field assigns null, which clears the look-at target; otherwise
            // the variable's current entity is used.
            entityRef.ServerAnimation.ScriptLookAtTarget = this.targetToLookAt != null ? this.targetToLookAt.GetValue(parent) : null;
        }
    }

    /// <summary>
    /// Activate or deactivate the resurrection ritaul brain.
    /// </summary>
    [Category("Misc")]
    [global::Description("Activate/Deactivate the fallen hero special brain for undead map 'resurrection'.")]
    public class ActivateDeactivateFallenHeroBrain : ScriptActionImmediate
    {
        [Persist]
        [EvilRequireComponent(typeof(FallenHeroRitualBrain))]
        private EntityVariable fallenHero;

        [Persist]
        private bool activate;

        /// <summary>
        /// Both flags are written on every Perform, so Active and Triggered are always set together
        /// and never changed on their own.
        /// </summary>
        [Persist]
        private bool triggered;

        /// <inheritdoc/>
        public override void Perform(ScriptActivity parent)
        {
            var target = this.fallenHero.GetValue(parent);

            if (target != null)
            {
                var brain = target.Cmp<FallenHeroRitualBrain>();
                if (brain != null)
                {
                    brain.Active = this.activate;
                    brain.Triggered = this.triggered;
                    // CheckBrain runs after both flags have been stored.
                    target.Brain.CheckBrain();
                }
            }
        }
    }
}
