/*
 * Client-side enumerations for action item states, animation and evil-hand state machines, input
 * results, editor hide flags, map and marker layers, mouse buttons, pooling and unit work states.
 * The [System.Flags] types use single-bit members that combine with bitwise OR. The others are
 * plain numbered lists. Some members are aliases that share another member's value, so comparisons
 * and switches cannot tell those names apart.
 */
namespace Seltalia.Client
{
    /// <summary>
    /// Each member other than Nothing is a distinct bit, so states combine: Enabled | Active is 6,
    /// and Nothing (0) means no bit is set.
    /// </summary>
    [System.Flags]
    public enum ActionItemState
    {
        Nothing = 0,
        Hidden = 1,
        Enabled = 2,
        Active = 4,
        Progress = 8,
        Finished = 16,
        Cooldown = 32,
    }

    public enum AnimationCastEffectTargetEn
    {
        Target = 0,
        Caster = 1,
    }

    [SageInternal.SageEnum]
    public enum AnimationMainState
    {
        idle = 0,
        walk = 1,
        stunned = 2,
        dead = 3,
        special = 4,
        carried = 5,
        onStrike = 6,
        /// <summary>
        /// Default is an alias with the same value 0 as idle, so both names compare equal and a
        /// switch can list only one of them.
        /// </summary>
        Default = idle,
    }

    public enum AttackTrailGroupEn
    {
        All = 0,
        Primary = 1,
        Secondary = 2,
    }

    [SageInternal.SageEnum]
    public enum CastAnimationState
    {
        Zero = 0,
        One = 1,
        Two = 2,
        Three = 3,
        Four = 4,
    }

    public enum ClientPrefabInitPriority
    {
        /// <summary>
        /// In numeric order TileManagerClient (-25) comes before EvilTerrain (-20), which comes
        /// before Default (0).
        /// </summary>
        TileManagerClient = -25,
        EvilTerrain = -20,
        Default = 0,
    }

    /// <summary>
    /// Stored in one byte, so any added value must stay within 0 to 255.
    /// </summary>
    public enum CollectionChanged : byte
    {
        ItemAdded = 0,
        ItemRemoved = 1,
        Finished = 2,
        /// <summary>
        /// Added, Removed and Reset are aliases for 0, 1 and 2, so Reset equals Finished.
        /// </summary>
        Added = ItemAdded,
        Removed = ItemRemoved,
        Reset = Finished,
    }

    public enum CullingGroupType
    {
        ParticleSystems = 0,
    }

    [SageInternal.SageEnum]
    public enum EvilHandMainState
    {
        Idle = 0,
        Cast = 1,
        PickupObject = 2,
        Point = 3,
        Shove = 4,
        RoomPaint = 5,
        GUI = 6,
        EvilHandIsNear = 7,
        /// <summary>
        /// Lower-case idle is an alias for Idle (0).
        /// </summary>
        idle = Idle,
    }

    [SageInternal.SageEnum]
    public enum EvilHandSlap
    {
        IdleToRight = 0,
        RightToLeft = 1,
        LeftToRight = 2,
    }

    [SageInternal.SageEnum("Unit Work/Fury")]
    public enum FuryWorkSubState
    {
        work_anvil = 0,
        work_pedal = 1,
    }

    public enum GameObjectContainers
    {
        TempGameObjects = 0,
        RuntimeObjects = 1,
        DPM_Marker = 2,
        TODO_POOLING = 3,
    }

    [SageInternal.SageEnum("Unit Work/Goblins")]
    public enum GoblinWorkSubState
    {
        work_crank = 0,
        work_wheel = 1,
        work_cran_or_boiler = 2,
    }

    [System.Flags]
    public enum GoodHideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontUnloadUnusedAsset = 16,
        DontSaveInBuild = 32,
        /// <summary>
        /// DontSave is 36, the OR of DontSaveInEditor 4 and DontSaveInBuild 32.
        /// </summary>
        DontSave = 36,
        /// <summary>
        /// HideAndDontSave is 39, made of HideInHierarchy 1, HideInInspector 2 and DontSave 36;
        /// NotEditable and DontUnloadUnusedAsset are not part of it.
        /// </summary>
        HideAndDontSave = 39,
    }

    public enum InputResult
    {
        Nothing = 0,
        Handled = 1,
        Completed = 2,
        /// <summary>
        /// Blocked shares value 1 with Handled, so code cannot distinguish a blocked result from a
        /// handled one.
        /// </summary>
        Blocked = Handled,
    }

    public enum LoopAllowEn
    {
        Both = 0,
        Looped = 1,
        NotLooped = 2,
    }

    /// <summary>
    /// No member is zero, so default(MapType) has no name; Campaign | Multiplayer gives 5.
    /// </summary>
    [System.Flags]
    public enum MapType
    {
        Campaign = 1,
        Sandbox = 2,
        Multiplayer = 4,
    }

    /// <summary>
    /// Members are single bits, so layers combine, for example Dig | DigPreview is 24.
    /// </summary>
    [System.Flags]
    public enum MarkerLayer
    {
        None = 0,
        Hover = 2,
        DigCancel = 4,
        Dig = 8,
        DigPreview = 16,
        FillCancel = 32,
        Fill = 64,
        FillPreview = 128,
        Room = 256,
        Highlight = 512,
        Debug = 2048,
    }

    [SageInternal.SageEnum]
    public enum MonsterMainState
    {
        nothing = 0,
        arena_train = 1,
        work = 2,
        fortify_wall = 3,
        drink_beer = 4,
        staff_room = 5,
        heal_hospital = 6,
        resurrect = 7,
        evil_hand_is_near = 8,
    }

    /// <summary>
    /// Buttons held together OR into one value, for example Left | Right is 3.
    /// </summary>
    [System.Flags]
    public enum MouseButton
    {
        None = 0,
        Left = 1,
        Right = 2,
        Middle = 4,
    }

    public enum PoolingState
    {
        Free = 0,
        Claimed = 1,
    }

    public enum ProgressBarType
    {
        Research = 0,
        MonsterUpgrade = 1,
        FlagPoleCapture = 2,
        Resurrection = 3,
    }

    [SageInternal.SageEnum]
    public enum SageDoorState
    {
        Closed = 0,
        Open_Front = 1,
        Open_Back = 2,
    }

    [SageInternal.SageEnum]
    public enum TrapDefaultStates
    {
        Idle = 0,
        Active = 1,
        Broken = 2,
    }

    [SageInternal.SageEnum("Unit Work/Trolls")]
    public enum TrollWorkSubState
    {
        work_anvil = 0,
        work_furnace = 1,
        work_bellow = 2,
    }

    [SageInternal.SageEnum("Unit Work/ud_bone")]
    public enum Ud_BoneWorkSubState
    {
        work_wait = 0,
        work_activate_emblem = 1,
        work_fill_kettle = 2,
        work_table = 3,
    }

    [SageInternal.SageEnum("Unit Work/ud_brain")]
    public enum Ud_BrainWorkSubState
    {
        work_look = 0,
        work_operate = 1,
    }

    /// <summary>
    /// Values run consecutively from 0 to 16, so brew1 + 2 is brew3 (8) and fire1 + 3 is fire4
    /// (13).
    /// </summary>
    [SageInternal.SageEnum]
    public enum WorkerAnimationSubState
    {
        nothing = 0,
        dig = 1,
        fill = 2,
        build_trap = 3,
        pray = 4,
        transport = 5,
        brew1 = 6,
        brew2 = 7,
        brew3 = 8,
        brew4 = 9,
        fire1 = 10,
        fire2 = 11,
        fire3 = 12,
        fire4 = 13,
        barrel1 = 14,
        admire = 15,
        evil_hand_is_near = 16,
    }

    [SageInternal.SageEnum]
    public enum WorkerTrapType
    {
        trap_floor = 0,
        trap_normal = 1,
    }
}
