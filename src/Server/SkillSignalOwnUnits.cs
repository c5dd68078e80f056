/*
 * When the skill takes effect, signals each SignalHornRallied unit of the master's owner with the
 * master's position and makes each one check its brain again.
 */
using Seltalia;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillSignalOwnUnits : SkillComponent
	{
		public override void OnStartEffect()
		{
		    foreach (var rallied in World.CmpList<SignalHornRallied>(Skill.Master.Owner))
		    {
		        rallied.Signal(Skill.Master.Location.Position);
                rallied.CurrentBrain.CheckBrain();
		    }
		}
	}
}
