/*
 * Exposes a skill's effective range as a single float value.
 */
namespace Seltalia.Server{
using Seltalia.Shared;

public interface ISkillRangeProvider
{
    float EffectiveRange { get; }
}

}
