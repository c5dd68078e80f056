/*
 * Reports, as a LocaContext, whether a skill could perform with given data.
 */
namespace Seltalia.Server{
using Seltalia.Shared;

public interface ISkillCouldPerform
{
    LocaContext CouldPerform(Skill.SkillData data);
}

}
