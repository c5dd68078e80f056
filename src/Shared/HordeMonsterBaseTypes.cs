/**
 * Soll die gleichen Werte wie das HordeMonsterBaseType haben. Muss von Hand gewartet sein.
 */
namespace Seltalia.Shared{
/// <summary>
/// Integer ids that must be kept in step with HordeMonsterBaseType by hand; Invalid is -1.
/// </summary>
public static class HordeMonsterBaseTypes
{

    public const int Bratling = 0;
    public const int Goblin = 1;
    public const int Orc = 2;
    public const int Naga = 3;
    public const int Troll = 4;
    public const int Invalid = -1;
}

}
