/*
 * Exposes a skill's effective cooldown and the time still remaining on it.
 */
namespace Seltalia.Server{
using Seltalia.Shared;

public interface ISkillCooldownProvider
{
    float EffectiveCooldown { get; }
    float CooldownRemaining { get; }
}

}
