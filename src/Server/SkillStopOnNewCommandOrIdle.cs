/*
 * While preparing, stops the skill on any of four master events: a new puppet order, cleared
 * orders, a new fight command, or the end of the fight.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillStopOnNewCommandOrIdle : SkillComponent
    {
        public override void OnStartPreparing()
        {
            Skill.Thought.WhenEvent(Skill.Master.Puppet.OnNewOrder).Stop();
            Skill.Thought.WhenEvent(Skill.Master.Puppet.OnOrdersCleared).Stop();
            Skill.Thought.WhenEvent(Skill.Master.Fight.OnNewCommand).Stop();
            Skill.Thought.WhenEvent(Skill.Master.Fight.FightEnded).Stop();
        }
    }
}
