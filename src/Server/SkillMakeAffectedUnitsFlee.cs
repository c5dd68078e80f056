/*
 * Makes affected units that have a valid brain and a Mover flee from the master's position for
 * fleeTime seconds, and extends the flee of units that are already fleeing.
 */
using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;
using SeltaliaAsync;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillMakeAffectedUnitsFlee : SkillComponent
	{
		[Persist]
		float fleeTime = 3;

		[Persist]
		float fleeSpeedup = 2;

		public override void OnEntityAffected (Entity e)
		{
			if (e.Has<WorkerFlee>() || !e.Brain.IsValid () || !e.Has<Mover> ()) return;
			var flee = e.CmpOrAdd<UnitFlee>();
			flee.FleeUntil = AI.Time + fleeTime;
			flee.FleeFrom = Skill.Master.Location.Position;
			// An already running flee keeps its speedup and its brain is not checked again; only
			// its end time and origin are refreshed.
			if (flee.Running) return;
			flee.Speedup = fleeSpeedup;
			e.Brain.CheckBrain ();
		}
	}
}
