/*
 * Steam achievement and stat identifiers, each in one byte; Invalid is 0, so a default
 * SteamAchievement is Invalid, and STAT_goldinbank and STAT_manainbank alias the collector stats.
 */
namespace Seltalia.Shared{
public enum SteamAchievement : byte
{
    Invalid,

    ACH_banishdeath,
    ACH_huntoverworld,
    ACH_huntkilledkingrobert,
    ACH_nagatrapfound,
    ACH_nagademigod,

    ACH_occupyunicorn,
    ACH_puppetkillallhumans,

    ACH_deadthewall,
    ACH_weddingallroyalsdead,
    ACH_weddingallroyalsalive,
    ACH_demon2succeeded,
    ACH_siegesuceeded,


    // collector achievements
    ACH_goldcollector_10000,
    /// <summary>
    /// Collector members are numbered implicitly, so inserting one above shifts every later value.
    /// </summary>
    ACH_goldcollector_100000,
    ACH_goldcollector_1000000,
    ACH_manacollector_2500,
	ACH_manacollector_25000,
	ACH_manacollector_250000,
    
    ACH_brewmaster,
    
    ACH_kingofthehill,
    ACH_dungeonlevel3,

    ACH_rollingstones,
    
    ACH_unleashthelord,
    ACH_fireanangrymonster,
    ACH_longerthanexpected,
}

public enum SteamStat : byte
{
    STAT_goldcollector,
    STAT_manacollector,
    STAT_minutesplayed,

    // The client's names for the collector stats.
    STAT_goldinbank = STAT_goldcollector,
    STAT_manainbank = STAT_manacollector
}
}
