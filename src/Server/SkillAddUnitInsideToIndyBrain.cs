/*
 * Keeps the skill master's TrapIndyBrain informed of which units are inside the skill's area,
 * adding units when they are affected and removing them when they are no longer affected.
 */
using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillAddUnitInsideToIndyBrain : SkillComponent
	{
		public override void OnEntityAffected (Entity e)
		{
			// The master itself, traps and units marked BlockIndyBrain are never added.
			if (e == Skill.Master || e.Has<Trap>() || e.Has<BlockIndyBrain>()) return;
			var indyBrain = Skill.Master.Cmp<TrapIndyBrain>();
			if (indyBrain != null && indyBrain.Running) {
				indyBrain.AddUnitsInside (e);
			}
		}

		/// <summary>
		/// Removal skips these filters and the Running check, so it is tried for any entity.
		/// </summary>
		public override void OnEntityUnaffected (Entity e)
		{
			var brain = Skill.Master.Cmp<TrapIndyBrain>();
			if (brain != null) {
				brain.RemoveUnitsInside (e);
			}
		}
	}
}
