/*
 * Decoration variants in one byte: phalanx, floor ornament and atmo light pieces.
 */
namespace Seltalia.Shared{
    public enum RacistDecoType : byte
    {
        Phalanx_00,
        Phalanx_01,
        Phalanx_02,
        Floor_Ornament_00,
        Floor_Ornament_01,
        race_AtmoLight_00,
        race_AtmoLight_01
    }
}
