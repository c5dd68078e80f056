/**
 * Soll die gleichen Werte wie das DemonMonsterBaseType haben. Muss von Hand gewartet sein.
 */
namespace Seltalia.Shared{
/// <summary>
/// Integer ids that must be kept in step with DemonMonsterBaseType by hand; Invalid is -1 so that 0
/// stays a valid id.
/// </summary>
public static class DemonMonsterBaseTypes
{

    public const int Servant = 0;
    public const int Dread = 1;
    public const int Shadow = 2;
    public const int Fury = 3;
    public const int Lust = 4;
    public const int Invalid = -1;
}

}
