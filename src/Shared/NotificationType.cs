/*
 * Notification kinds; ResearchStageFinished aliases ReasearchFinished, so both share one value,
 * and inserting a member shifts all implicit values after it.
 */
namespace Seltalia.Shared
{
    public enum NotificationType
    {
        HeroesEnteredDungeon,
        Payday,
        Strike,
        CreatureLost,
        DungeonHeartAttacked,
        CreatureThirsty,
        NewDungeonlevel2Available,
        NewDungeonlevel3Available,
        NewTutorialAvailable,

        TrapExhausted,
        ReasearchFinished,
        NewAreaDiscovered,
        QuestFinished,
        CameraEvent,
        
        SectorLost,
        SectorAttacked,
        EnemyDungeonlevel,
        RichGoldExhausted,
        NoTreasureNearby,
        ResearchStageFinished = ReasearchFinished,
    }
}
