/*
 * Picks the skill data an AI caster uses against a combat target.
 */
namespace Seltalia.Server{
using Seltalia.Shared;

public interface ISkillAiTargetSelection
{
    Skill.SkillData FindBestData(Combat combatTarget);
}

}
