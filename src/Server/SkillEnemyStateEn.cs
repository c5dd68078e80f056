/*
 * Filter that selects enemies, friends, or all for a skill.
 */
namespace Seltalia.Server{

enum SkillEnemyStateEn
{
    Enemies,
    Friends,
    All
}

}
