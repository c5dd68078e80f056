/*
 * Performance categories for PerfMon; every value except Nothing carries a CategoryType saying
 * whether it records the last value per frame, immediate values, or values accumulated over a
 * frame.
 */
using static Seltalia.Server.PerfMon;
namespace Seltalia.Server{
public enum PerfCat
{
    Nothing,
    [CategoryType(PerfCategoryType.LastValuePerFrame)]
    EntityCount,
    [CategoryType(PerfCategoryType.Immediate)]
    FlowField,
    [CategoryType(PerfCategoryType.LastValuePerFrame)]
    ClaimedFlowFieldCount,
    [CategoryType(PerfCategoryType.AccumulatedPerFrame)]
    FlowFieldTime,
    
    [CategoryType(PerfCategoryType.AccumulatedPerFrame)]
    JobReachabilityTime,
    [CategoryType(PerfCategoryType.AccumulatedPerFrame)]
    ReachabilityFieldTime,
    [CategoryType(PerfCategoryType.Immediate)]
    NoFlowFieldReady
}
}
