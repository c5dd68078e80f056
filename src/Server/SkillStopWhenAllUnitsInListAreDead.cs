/*
 * Ties a skill to a list of entities read from a global script variable: the skill refuses to
 * start when none of them is alive and, once in effect, stops as soon as all of them are dead. A
 * missing ScriptManager or variable gives an empty list, which counts as everyone dead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillStopWhenAllUnitsInListAreDead : SkillComponent, ISkillCouldPerform
	{
		[Persist, GlobalScriptVariable(Type=typeof(List<Entity>))]
		string listVariable;

		public LocaContext CouldPerform (Skill.SkillData data) {
			return IsEveryoneDead() ? Loca.casterror_invalid_target : LocaContext.Null;
		}

		bool IsEveryoneDead()
		{
			var readVariable = GetList ();
			if (readVariable == null) return true;
			// Any returns false for an empty list, so an empty list counts as all dead.
			return !readVariable.Any (Combat.IsAlive);
		}

		IEnumerable<Entity> GetList ()
		{
			var scriptManager = World.Cmp<ScriptManager>();
			if (scriptManager == null) {
				return EvilEnumerable.Empty<Entity> ();
			}
			var readVariable = (IEnumerable<Entity>)scriptManager.GetValue<List<Entity>>(listVariable) ?? EvilEnumerable.Empty<Entity> ();
			return readVariable;
		}

		public override void OnStartEffect() {
			// The check runs every 2 seconds and also on each listed unit's Died event, so a stop
			// does not have to wait for the next interval.
			Skill.Thought.Every(2).When(IsEveryoneDead).Stop ();
			foreach (var unit in GetList ()) {
				// The units are read once here; entities added to the variable later are covered
				// only by the periodic check.
				Skill.Thought.WhenEvent<Combat.DiedFn, Combat, Combat> (unit.Combat.Died).Do (StopWhenEveryoneDied);
			}
		}

		BrainInstruction StopWhenEveryoneDied()
		{
			if (IsEveryoneDead()) {
				return Skill.Stop ();
			}
			return null;
		}
	}
}
