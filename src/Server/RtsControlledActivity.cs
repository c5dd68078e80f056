using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Always on activity to handle user interaction.
    /// Handles RPC User commands that issue Orders to this Unit.
    /// If the unit has orders, start executing them by giving up control.
    /// Else handle teleport stuff and try harder to attack things.
    /// </summary>
    public class RtsControlledActivity : Activity, IComponentPriorized, IActivityPerform, IBrainDescription
    {
        [BuffableAttribute, Persist, Hidden] private RefCountedBool blockUserInput = new RefCountedBool();
        public RefCountedBool BlockUserInput { get { return blockUserInput.With(this, "BlockUserInput"); } }
        [Hidden] [Synch] [Persist] private bool isControllable = false;
        public bool IsControllable
        {
            get { return isControllable; }
            set
            {
                // DO NOT EDIT THIS GENERATED CODE!
                ServerUtils.Set(this, 20467, ref isControllable, value);
            }
        }
        [NonSerialized] private FlowField claimedMoveCostField = null;

        #region Activity Members

        [Persist][Hidden] private Thought newOrderAndNotInPuppet = null;
        [Persist][Hidden] private float originalAggroRadius;
        [Persist][Constant] private bool alwaysDrawWeapon = false;//make close combat units draw their sword.

        public override void OnPush()
        {
            base.OnPush();

            Mover.UseBattleSpeedFactor.Increment();
            CheckControllable();
            newOrderAndNotInPuppet = Thought.
                WhenTriggered("NewOrderAndNotInPuppet").
                Do(HandleNewOrder);
            Entity.Puppet.OnNewOrder.Register(OnNewOrder);

            Entity.Brain.AddStunHandler(this);
            originalAggroRadius = Entity.Combat.AggroRadius;
            var aggroRadius = Constants.Instance.RtsAggroRadius;
            var attackSkill = Entity.Fight.AttackSkill;
            if (attackSkill != null)
            {
                var rangeProvider = attackSkill.Entity.Cmp<ISkillRangeProvider>();
                if (rangeProvider != null)
                    aggroRadius = Math.Max(aggroRadius, rangeProvider.EffectiveRange);
            }
            Entity.Combat.AggroRadius = aggroRadius;

            Entity.Combat.AttackReceived.Register(OnAttackReceived);
            if (alwaysDrawWeapon)
                Entity.Combat.WeaponDrawn.Increment(this);
        }

        public BrainInstruction Perform()
        {
            Claim(Pos.Zero);
            // Wait for orders
            if (Entity.Puppet.HasOrders)
                return Wait(Entity.Puppet, BrainAbortAction.Abort);
            // Go back to your home region
            if (Entity.Region != Region.GetHomeRegion(Entity.Owner))
            {
                var teleport = Entity.Location.IsStandingOnTeleport();
                if (teleport != null)
                {
                    SetOrder(null, OrderType.MoveAttack, teleport.ExitArea.GetFreeSpot(Entity.Owner, Entity.Location.location), null, false);
                    return BrainDead();
                }
            }
            else
                return Stop();
            // Help your friends
            return Wait(Entity.CmpOrAdd<RtsDefend>(), BrainAbortAction.Abort);
        }

        public override void OnPop()
        {
            Mover.UseBattleSpeedFactor.Decrement();
            base.OnPop();
            CheckControllable();
            Claim(Pos.Zero);
            Entity.Puppet.OnNewOrder.Unregister(OnNewOrder);
            if (!GameLogicServer.BeforeSave)
                Entity.Puppet.ClearOrdersNonScript();//maybe clear orders is called when dead (e.g. CloseCombatsPopped). Allow new Orders after res from the centre.
            Entity.Brain.RemoveStunHandler(this);
            Entity.Combat.AggroRadius = originalAggroRadius;
            Entity.Combat.AttackReceived.Unregister(OnAttackReceived);
            if (alwaysDrawWeapon)
                Entity.Combat.WeaponDrawn.Decrement(this);
        }

        private void OnAttackReceived(Combat.DamageData data, Combat defender)
        {
            if (!data.Attacker.IsValid())
                return;

            foreach (var unit in BrainUtils.FindAround<Combat>(Entity, Constants.Instance.AlertRadius))
                if (unit.Entity.Owner == Entity.Owner && unit.Entity != Entity)
                    unit.EnterFightWith(data.Attacker);
        }

        private void OnNewOrder()
        {
            if (!Entity.Puppet.Running)
                newOrderAndNotInPuppet.TriggerIfNotTriggered();
        }

        private BrainInstruction HandleNewOrder()
        {
            if (Entity.Puppet.Running)
                return null;
            
            return Wait(Entity.Puppet, BrainAbortAction.Abort);
        }

        public static bool IsControlled(Entity entity)
        {
            var controlled = entity.Cmp<RtsControlledActivity>();
            return controlled != null && controlled.Running;
        }

        #endregion

        #region ITerraObjectInitialization members

        public override void OnEndCreate(bool isNewCreated)
        {
            base.OnEndCreate(isNewCreated);
            if (isNewCreated)
            {
                BlockUserInput.OnActivated.Register0(CheckControllable);
                BlockUserInput.OnDeactivated.Register0(CheckControllable);
            }
            CheckControllable();
        }

        public override void Dispose()
        {
            base.Dispose();
            Claim(Pos.Zero);
        }
        #endregion

        #region RPCs

        internal void CheckControllable()
        {
            IsControllable = CalculateIsControllable();
        }

        private bool CalculateIsControllable()
        {
            if (BlockUserInput)
                return false;
            if (!Entity.Owner.IsHuman())
                return false;
            if (Combat.IsCharmed(Entity))
                return false;
            if (!Combat.IsAlive(Entity))
                return false;
            return true;
        }

        [RPCTarget]
        public void MoveOrder(Player sendingPlayer, Pos targetPosition, Pos formationOffset, float formationSpeedFactor, bool attack, bool queue)
        {
            Assert(sendingPlayer.Owner == Entity.Owner);
            if (sendingPlayer.Owner != Entity.Owner)
                return;
            Log("RtsMove to {0} with formation {1}", targetPosition, formationOffset);
            if (!IsControllable)
                return;
            targetPosition = targetPosition.FindNearestWalkableInLargeArea();
            if (targetPosition == Pos.Zero)
                return;

            Claim(targetPosition);
            Entity.Puppet.SetOrderActivity(Entity.CmpOrAdd<RtsPuppetMove>(), new RtsPuppetMove.MovementData { Target = targetPosition, FormationOffset = formationOffset, FormationSpeedFactor = formationSpeedFactor, Attack = attack }, queue, false, false);
            RRTSControl.PlayMoveEffect(sendingPlayer, Entity.IsWalkable(targetPosition + formationOffset) ? targetPosition + formationOffset : targetPosition, null, attack ? OrderType.MoveAttack : OrderType.Move);
        }

        [RPCTarget]
        public void SetOrder(Player sendingPlayer, OrderType type, Pos targetPosition, Entity targetUnit, bool queue)
        {
            Assert(sendingPlayer == null || sendingPlayer.Owner == Entity.Owner);
            if (sendingPlayer != null && sendingPlayer.Owner != Entity.Owner)//filter out RPCs for other playes
                return;

            if (type == OrderType.Move || type == OrderType.MoveAttack)
            {
                targetPosition = targetPosition.FindNearestWalkableInLargeArea();
                if (targetPosition == Pos.Zero)
                    return;
            }

            if (targetUnit == null && (type == OrderType.Follow || type == OrderType.Attack || type == OrderType.Interact))
                return;

            Log("SetOrder {0}", type);

            if (!IsControllable)
                return;

            if (type == OrderType.Attack && !queue)
            {
                var puppetAttack = Entity.Cmp<PuppetAttack>();
                if (puppetAttack != null && puppetAttack.Running && targetUnit.Combat != null && puppetAttack.Data == targetUnit.Combat)
                    if (!Entity.Puppet.HasAdditionalOrders)
                        return;//order would be equal, do nothing
            }

            Claim(targetPosition);
            Entity.Puppet.SetOrder(type, targetPosition, targetUnit, queue, false, false);

            switch (type)
            {
                case OrderType.Stop:
                case OrderType.Hold: break;
                default:
                    Pos eventPos = targetPosition;
                    if (eventPos == Pos.Zero && targetUnit != null)
                        eventPos = targetUnit.Location.Position;

                    if (eventPos != Pos.Zero)
                    {
                        if (sendingPlayer != null)
                            RRTSControl.PlayMoveEffect(sendingPlayer, eventPos, targetUnit, type);
                        else
                            RRTSControl.PlayMoveEffect(Entity.Owner, eventPos, targetUnit, type);  
                    }
                    break;
            }
        }

        private void Claim(Pos targetPosition)
        {
            if (claimedMoveCostField != null)
                FlowFieldManager.Instance.Release(claimedMoveCostField, Entity);
            claimedMoveCostField = null;
            if (targetPosition != Pos.Zero && Entity.Region != null)
                claimedMoveCostField = FlowFieldManager.Instance.Claim(targetPosition, Entity.GetCostField(), Entity, FlowFieldManager.Priority.PrepareMove);
        }
        #endregion

        #region Brain Description

        public ComponentCreationPriority ConstructionPriority
        {
            get { return ComponentCreationPriority.RtsControlledActivity; }
        }

        public ActivityInfo ActivityInfo { get { return new ActivityInfo { ActivityDescription = Loca.activity_fight, ActivityType = ActivityTypeEn.Fight}; } }
        #endregion
    }
}
