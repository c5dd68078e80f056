/*
 * Category of an action button and the overlay shown on it.
 */
namespace Seltalia.Shared {

public enum ActionButtonCategory
{
    Default,
    Research,
    Skill,
    PassiveSkill
}

public enum ActionButtonOverlay
{
    None,
    Research,
    Efficiency,
    MoreLifeEnergy
}

}
