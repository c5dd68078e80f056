/*
 * What the evil hand picks up; Default aliases Monster at 0.
 */
namespace Seltalia.Shared{

public enum EvilHandPickupTypeEn : byte
{
    Monster,
    Hero,
    Gold,
    Mana,
    Toolbox,
    Beer,
    Loot,
    Orb,
    Default = Monster,
}
}
