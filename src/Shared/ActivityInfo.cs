/*
 * Describes activities: how an activity is performed, and a serializable pair of a localized
 * description and an activity type.
 */
using Loca = Seltalia.Shared.Loca;

namespace Seltalia.Shared{
public enum ActivityPerformType
{
    BrainDead,
    Perform,
    PerformAll
}

/// <summary>
/// An ActivityInfo is the value IBrain.PushActivityInfo pushes onto a brain's activity stack.
/// </summary>
[System.Serializable]
public struct ActivityInfo
{
    public Loca.Entry ActivityDescription;
    public ActivityTypeEn ActivityType;

}

/// <summary>
/// Byte-backed and numbered implicitly, so inserting a member shifts every later value and caps the
/// list at 256 members.
/// </summary>
public enum ActivityTypeEn : byte
{
    Nothing,
    Armory,
    BrewBeer,
    BringCollectible,
    BuildGimmick_Door,
    BuildGimmick_Trap,
    BringGoldOrMana,
    BringLoot,
    Dig,
    DragMonster,
    DrinkBeer,
    EvilHandCarried,
    Fight,
    FightAlerted,
    FleeFromCombat,
    FortifyWall,
    GoldDig,
    GoofAround,
    GuardRoom,
    Healing,
    GetWorshipped,
    Library,
    NeedsHealingWhenKilled,
    Payday,
    PraiseTheLord,
    Relax_Idle,
    Relax_BeatWorker,
    Relax_StaffRoom,
    ResurrectMonster,
    Stunned,
    Training_XP,
    Training_Upgrade,
    WorkerFlee,
    Workshop,
    Angry,
    Motivate,
    Rally
}


}
