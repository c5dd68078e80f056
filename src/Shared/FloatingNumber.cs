/*
 * Kind of value a floating number displays, from Health to XP.
 */
namespace Seltalia.Shared{

public enum FloatingNumber
{
    Health,
    Gold,
    Mana,
    Evilness,
    WorkshopPoints,
    CombatLevel,
    ProductionLevel,
    XP
}


}
