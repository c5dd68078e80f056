using System;
using Seltalia.Shared;
using UnityEngine;
using Seltalia.Internal.Client;

namespace Seltalia.Client
{
    public class SkillClient : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdate
    {
        #region Datastruct

        /// <summary>
        /// Parameter which your skill gets.
        /// Depends on the skill drag matrix, which one is used.
        /// For example if it is configured Drag Object To Player the GameObject
        /// Field will be set.
        /// </summary>
        public class SkillData
        {
            /// <summary>
            /// Target can be a CharacterClient or a BuildingClient
            /// </summary>
            public GameObject Target;

            /// <summary>
            /// Position where the user hits the terrain
            /// </summary>
            public Pos Place;

            public SkillData(GameObject target)
            {
                Target = target;
            }

            public SkillData(Pos place)
            {
                Place = place;
            }

            public SkillData()
            {
            }
        }

        #endregion

        #region Synced Variables

        [SynchFrom(27773, false)]
        [NonSerialized]
        private float cooldown;

        [SynchFrom(42359, false)]
        [NonSerialized]
        private float nextTimeAvailable;

        [SynchFrom(10173, false)]
        [NonSerialized]
        public float energyCost;

        [SynchFrom(24984)]
        [NonSerialized]
        public bool IsRunning;

        [SynchFrom(38252)]
        [NonSerialized]
        public bool IsStandardAttackAction;

        [SynchFrom(24989, false)]
        public float manaCost;

        [SynchFrom(62242, false)]
        [NonSerialized]
        private Template needsResearch;

        [SynchFrom(52036, false)]
        [NonSerialized]
        private float visualRadius = 1F;

        [SynchFrom(9946)]
        [NonSerialized]
        public bool AllowAutoCast;

        [SynchFrom(36053)]
        [NonSerialized]
        public bool IsAutoCast;

        #endregion

        #region Public interface

        /// <summary>
        /// Called whenever something the hudskillaction must update.
        /// For example mana costs changed, or if the skill is auto cast enabled
        /// </summary>
        public event Action OnStateChanged
        {
            add
            {
                Assert(this, gameObject != null, "Someone registers OnStateChanged but we are already destroyed!");
                onStateChanged += value;
                if (onStateChangedRegCount++ == 0)
                {
                    RegisterUpdate();
                }
            }
            remove
            {
                onStateChanged -= value;
                if (--onStateChangedRegCount == 0)
                {
                    UnregisterUpdate();
                }
            }
        }

        void IEvilUpdate.EvilUpdate()
        {
            if (!OwnerClient.Get(gameObject).IsHuman())
            {
                return;
            }

            if (UtilsClient.IsServerShuttingDown)
            {
                return;
            }

            // mana is synched via another component
            bool canBeCastCheck = CanBeCast(gameObject).Valid;
            if (canBeCastCheck == canBeCast)
            {
                canBeCast = !canBeCast;
                isDirty = true;
            }

            // Cooldown is synched via timestamp, so we need to check if we are
            // not in cooldown anymore.
            if (inCooldown && CooldownRemaining <= 0)
            {
                inCooldown = false;
                isDirty = true;
            }

            // dirty state stuff
            if (isDirty)
            {
                isDirty = false;
                onStateChanged();
            }
        }

        /// <summary>
        /// How long is the skill still in cooldown? 0.X
        /// </summary>
        public float CooldownRemaining
        {
            get { return cooldown <= 0 ? 0 : Math.Max(0, nextTimeAvailable - ServerTime.time); }
        }

        /// <summary>
        /// How long this skill cooldown, returns 20.0 if the skill has 20s of cooldown
        /// </summary>
        public float CooldownTotal
        {
            get { return cooldown; }
        }

        #endregion

        #region Internal helpers
        [SynchFrom(42359, false)]
        private void SetInCooldown(float value)
        {
            inCooldown = (value - ServerTime.time) > 0;
        }

        [SynchFrom(24984)]
        [SynchFrom(42359, false)]
        [SynchFrom(36053)]
        [SynchFrom(9946)]
        private void StateChanged()
        {
            isDirty = true;
        }

        // Unity calls OnEnable AFTER all public fields have been synched.

#pragma warning disable 168
        protected override void OnEvilEnable()
        {
            base.OnEvilEnable();
            // no one listens for state changes, so no update is needed
            if (onStateChangedRegCount == 0)
            {
                UnregisterUpdate();
            }
        }
#pragma warning restore 168
        #endregion

        #region Logic

        /// <summary>
        /// Returns a valid error text if the skill cannot be cast on the given data.
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public LocaManager.Translation CanBeCast(GameObject master, SkillData data)
        {
            LocaManager.Translation canBeCast = CanBeCast(master);
            if (canBeCast.Valid)
            {
                return canBeCast;
            }

            //  The skill drag matrix doesnt even allow to collect the data we need to cast this skill
            if (IsEnemyTarget && !OwnerClient.AreEnemies(master, data.Target))
            {
                return Loca.casterror_invalid_target;
            }
            else if (IsFriendTarget && !OwnerClient.AreFriends(master, data.Target))
            {
                return Loca.casterror_invalid_target;
            }
            else if (IsPositionTarget && data.Place == Pos.Zero)
            {
                return Loca.casterror_invalid_target;
            }

            return Loca.Null;
        }

        /// <summary>
        /// Checks cooldown on client side
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        public LocaManager.Translation CanBeCast(GameObject master)
        {
            if (UtilsClient.IsServerShuttingDown)
            {
                return Loca.internal_error;
            }

            if (IsToggleable && IsRunning)
            {
                return Loca.Null;
            }

            if (CooldownRemaining > 0)
            {
                return Loca.casterror_on_cooldown;
            }

            if (manaCost > 0)
            {
                OwnerEn owner = OwnerClient.Get(gameObject);
                PlayerStatsClient stats = PlayerStatsClient.GetPlayerStatsClientOfOwner(this, owner, true);
                if (stats == null)
                {
                    Warn(this, "There is no PlayerStatsClient for owner '{0}'", owner);
                    return Loca.internal_error;
                }
                if (stats.Mana < manaCost)
                {
                    return Loca.casterror_not_enough_mana;
                }
            }

            if (!IsResearched())
            {
                return Loca.research_not_available;
            }

            if (energyCost > 0)
            {
                SkillMasterClient master_ = master.GetComponentInParent<SkillMasterClient>();
                if (master_ == null || energyCost > master_.Energy)
                {
                    return Loca.casterror_not_enough_energy;
                }
            }

            return LocaManager.Translation.Null;
        }

        /// <summary>
        /// Cancels this skill on the server side, the skill needs to be IsRunning flagged..
        /// </summary>
        public void CancelSkill()
        {
            if (isPermanentActive)
            {
                Error("Cannot cancel an permanent active skill");
                return;
            }

            if (!IsRunning)
            {
                Error("Cannot cancel a skill that is not running");
                return;
            }

            RSkill.Cancel(this);
        }

        /// <summary>
        /// Excutes this skill instantly on the server side. Will check cooldown first.
        /// </summary>
        public void Execute(GameObject master, SkillData data)
        {
            if (isPermanentActive)
            {
                return;
            }

            LocaManager.Translation canBeCast = CanBeCast(master, data);
            if (!canBeCast.Valid)
            {
                RSkill.ExecuteAll(new UnityEngine.Component[] { this }, data, UnityEngine.Input.GetKey(KeyCode.Menu));
            }
            else
            {
                if (canBeCast.id != Loca.casterror_on_cooldown.id
                    || !IsRecastByHoldingMouse)
                {
                    Popup.Add(canBeCast);
                }
            }
        }

        /// <summary>
        /// Starts the execution of this skill. Whether it will cast it instantly or slot it into
        /// SkillSlotUI depends on the skill drag matrix.
        /// </summary>
        public void StartExecute(GameObject master, CursorEn? customCursor = null)
        {
            SkillCastMode mode = EvilInputManager.instance.Get<SkillCastMode>();
            if (mode.isActive)
            {
                mode.isActive = false;
            }

            if (CanBeCast(master).Valid)
            {
                return;
            }

            if (IsSelfTarget)
            {
                Execute(master, new SkillData());
            }
            else if (IsRunning && IsToggleable) // cancel toggled skills
            {
                CancelSkill();
            }
            else
            {
                mode.isAttack = IsStandardAttackAction;
                mode.Cursor = customCursor ?? (IsStandardAttackAction ? CursorEn.Attack : CursorEn.Cast);
                mode.skills.Add(this);
                mode.isActive = true;
            }
        }

        public bool isPermanentActive
        {
            get { return HasServerComponent(53014); }
        }

        /// <summary>
        /// Skill target is only self
        /// </summary>
        public bool IsSelfTarget
        {
            get { return HasServerComponent(50123); }
        }

        /// <summary>
        /// Skill target is only an enemy unit or building
        /// </summary>
        public bool IsEnemyTarget
        {
            get { return HasServerComponent(12463); }
        }

        /// <summary>
        /// Skill target is only an friend unit or building
        /// </summary>
        public bool IsFriendTarget
        {
            get { return HasServerComponent(41640); }
        }


        /// <summary>
        /// Skill target is only a position in the game world
        /// </summary>
        public bool IsPositionTarget
        {
            get { return HasServerComponent(12668); }
        }

        /// <summary>
        /// Is this a toggled skill
        /// </summary>
        public bool IsToggleable
        {
            get { return HasServerComponent(18874); }
        }

        /// <summary>
        /// Can this skill be recast by holding the mouse button
        /// </summary>
        public bool IsRecastByHoldingMouse
        {
            get { return HasServerComponent(55660); }
        }
        #endregion

        #region Skill casting logic
        private bool inCooldown;
        private bool isDirty;
        private System.Action onStateChanged;
        private int onStateChangedRegCount;
        private LocaManager.Translation errorText;
        private bool canBeCast;
        #endregion

        #region Skill UI View helpers

        /// <summary>
        /// basically this skill is basically an standard skill and should be
        /// in any skill bar.
        /// </summary>
        public bool ShowSkillInUI
        {
            get { return !isPermanentActive && !IsStandardAttackAction; }
        }

        public float VisualRadius
        {
            get { return visualRadius; }
        }

        /// <summary>
        /// Base bar is currently used in IsResearched()
        /// </summary>
        /// <returns></returns>
        public bool IsResearched()
        {
            if (!needsResearch)
            {
                return true;
            }

            RingMenuManagerClient mr = RingMenuManagerClient.GetInstance(OwnerClient.Get(gameObject), false);

            // if we dont get any manager then this skill is usable by default
            if (mr == null)
            {
                return true;
            }

            ResearchItemClient research = mr.GetResearch(needsResearch);

            return research.IsResearched;
        }
        #endregion

#if DEBUG
        EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater
        {
            get { return _Debug_Updater; }
            set { _Debug_Updater = value; }
        }
#endif
    }
}
