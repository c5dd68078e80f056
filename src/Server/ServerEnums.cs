/*
 * Server enumerations for buff categories, component and entity creation priorities, and game
 * event types.
 */
namespace Seltalia.Server
{
    public enum BuffPartCategoriesEn
    {
        None = 0,
        Slow = 1,
        Charm = 2,
        Fear = 3,
    }

    /// <summary>
    /// Numeric order differs from declaration order in one place: SkillTargetSensor (70) is
    /// declared before Brain (10), so sorting by value puts Brain first.
    /// </summary>
    public enum ComponentCreationPriority
    {
        Location = -100,
        TileManager = -50,
        Region = -45,
        RingMenuManager = -40,
        BuffIncreaseStrengthWhenResearched = -16,
        Buff = -15,
        Room = -10,
        RoomCollection = -9,
        PhxStimulus = -5,
        SkillMaster = -1,
        Door = 1,
        RtsControlledActivity = 5,
        SkillTargetSensor = 70,
        Brain = 10,
        PrefabReference = 100,
    }

    /// <summary>
    /// Values run from World (-100) up to PlayerStats (100).
    /// </summary>
    public enum EntityCreationPriority
    {
        World = -100,
        Region = -50,
        ThroneRoom = -30,
        OtherRoom = -20,
        Raid = -10,
        ScriptContainer = 50,
        PlayerStats = 100,
    }

    public enum GameEventType
    {
        Payday = 0,
        DungeonTier2 = 1,
        DungeonTier3 = 2,
        PopulationLimitReached = 3,
        MapSpecific1 = 4,
        MapSpecific2 = 5,
        MapSpecific3 = 6,
    }
}
