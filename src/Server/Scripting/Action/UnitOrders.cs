/*
 * Unit orders, each implementing IUnitOrder.Perform(entity, parent), which GiveOrderToUnit invokes
 * for living units. Attack, move and move-attack pass an OrderType, a position or target entity,
 * and the addToQueue and blockUserInput flags to Puppet.SetOrder. The animation order and
 * MoveOrder's formation path instead hand a specific puppet activity and its data object to
 * Puppet.SetOrderActivity. UseSkillOrder bypasses the puppet and executes a skill found on the
 * unit's SkillMaster, and StopOrder clears the puppet's orders.
 */
namespace Seltalia.Server.Scripting.Action
{
    using Seltalia.Shared;

    /// <summary>
    /// Play a special animation
    /// </summary>
    public class PlaySpecialAnimationOrder : IUnitOrder
    {
        [Persist]
        [NoAllowNull]
        [Constant]
        [SpecialAnimationName(UseScriptEntity = true)]
        private string animation;

        [Persist]
        [NoAllowNull]
        [Constant]
        [Description("If >0, play the animation looped for so many seconds, then remove the order")]
        [HiddenIf("Once", "True")]
        private FloatVariable duration;

        [Persist]
        [Constant]
        [Description("Just play the animation once and then remove the order")]
        private bool once = true;

        [Persist]
        [Constant]
        private bool addToQueue;

        [Persist]
        [Constant]
        private bool blockUserInput;

        /// <inheritdoc/>
        public void Perform(Entity entity, ScriptActivity parent)
        {
            // An empty or null animation name leaves the unit's orders unchanged.
            if (string.IsNullOrEmpty(this.animation))
                return;

            // Duration is evaluated even when once is true; both values are put into the info
            // object.
            var info = new PuppetAnimation.Info { AnimationName = this.animation, Once = this.once, Duration = this.duration.GetValue(parent) };

            // PuppetAnimation is added to the entity on first use and passed in as the activity
            // that runs the info.
            entity.Puppet.SetOrderActivity(entity.CmpOrAdd<PuppetAnimation>(), info, this.addToQueue, this.blockUserInput, true);
        }
    }

    /// <summary>
    /// Attack an entity with the given entity variable
    /// </summary>
    public class AttackOrder : IUnitOrder
    {
        [Persist]
        [NoAllowNull]
        private EntityVariable victim;

        [Persist]
        private bool addToQueue;

        [Persist]
        private bool blockUserInput;

        /// <inheritdoc/>
        public void Perform(Entity entity, ScriptActivity parent)
        {
            var target = this.victim.GetValue(parent);
            // A null victim means no attack order is issued.
            if (target != null)
            {
                // The position argument is Pos.Zero; the victim entity is passed as the target.
                entity.Puppet.SetOrder(OrderType.Attack, Pos.Zero, target, this.addToQueue, this.blockUserInput, true);
            }
        }
    }

#pragma warning disable 1591
    /// <summary>
    /// Perform a move action
    /// </summary>
    public class MoveOrder : IUnitOrder
    {
        [Persist]
        [NoAllowNull]
        private Location target;

        [Persist]
        private bool addToQueue;

        [Persist]
        private bool blockUserInput;

        [Persist]
        public bool useFormation;

        public void Perform(Entity entity, ScriptActivity parent)
        {
            // Perform uses the target's Position and passes no entity.
            entity.Puppet.SetOrder(OrderType.Move, this.target.Position, null, this.addToQueue, this.blockUserInput, true);
        }

        public void PerformFormation(Entity entity, Pos offset, Entity leader, float speedFactor)
        {
            var puppet = entity.Puppet;
            var move = entity.CmpOrAdd<PuppetMove>();
            // The formation path fills MovementData with the target location, this unit's
            // formation offset and the speed factor, then gives it to PuppetMove through
            // SetOrderActivity.
            var data = new Mover.MovementData() { Target = target.location, FormationOffset = offset, FormationSpeedFactor = speedFactor };
            puppet.SetOrderActivity(move, data, addToQueue, blockUserInput, true);
        }
    }
#pragma warning restore 1591

    /// <summary>
    /// Perform a move attack action
    /// </summary>
    public class MoveAttackOrder : IUnitOrder
    {
        [Persist]
        [NoAllowNull]
        private Location target;

        [Persist]
        private bool addToQueue;

        [Persist]
        private bool blockUserInput;

        /// <inheritdoc/>
        public void Perform(Entity entity, ScriptActivity parent)
        {
            // The call matches MoveOrder.Perform, except that it uses OrderType.MoveAttack.
            entity.Puppet.SetOrder(OrderType.MoveAttack, this.target.Position, null, this.addToQueue, this.blockUserInput, true);
        }
    }

    /// <summary>
    /// Clears orders
    /// </summary>
    public class StopOrder : IUnitOrder
    {
        /// <inheritdoc/>
        public void Perform(Entity entity, ScriptActivity parent)
        {
            entity.Puppet.ClearOrders();
        }
    }

    /// <summary>
    /// Use a skill on an entity or position
    /// </summary>
    public class UseSkillOrder : IUnitOrder
    {
        [Persist]
        [NoAllowNull]
        [EvilRequireComponent(typeof(Skill))]
        private EntityTemplate skill;

        [Persist]
        [NoAllowNull]
        private EntityVariable skillTargetEntity;

        [Persist]
        [NoAllowNull]
        [HiddenUnless("Skill", "")]
        private Location skillTargetPosition;

        [Persist]
        private bool addToQueue;

        [Persist]
        private bool blockUserInput;

        [Persist]
        private bool showMessageToUserIfFailed;

        /// <inheritdoc/>
        public void Perform(Entity entity, ScriptActivity parent)
        {
            var targetEntity = this.skillTargetEntity.GetValue(parent);
            // The position is used only when the entity variable yields null and a position is
            // set; otherwise Pos.Zero is passed. A target entity therefore always takes precedence
            // over skillTargetPosition.
            var targetPosition = targetEntity == null && this.skillTargetPosition != null ? this.skillTargetPosition.Position : Pos.Zero;
            var skillMaster = entity.Cmp<SkillMaster>();
            // A unit without a SkillMaster ends the order silently.
            if (skillMaster == null)
            {
                return;
            }

            // The skill is looked up by its template, so the unit must already own it; otherwise a
            // warning names the skill, the unit and the script.
            var skill = skillMaster.FindSkill(this.skill);
            if (skill != null)
            {
                skill.Execute(targetEntity, targetPosition, this.showMessageToUserIfFailed);
            }
            else
            {
                LoggingBase<IComponent>.Warn(parent, "Script Error in {2}. Cannot execute skill {0} on {1}. Unit does not have that skill.", this.skill, entity, parent);
            }
        }
    }
}
