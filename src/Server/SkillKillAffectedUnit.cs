/*
 * Kills each affected unit at once, or after delay seconds through a timed event that carries the
 * entity as its cookie.
 */
using Seltalia;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillKillAffectedUnit : SkillComponent
	{
		[Persist] float delay;

		[Persist] bool canDamageIgnored;

		public override void OnEntityAffected (Entity e)
		{
			if (delay == 0) {
				Kill (e);
			} else {
				AI.Updater.AddTimedEvent (Kill, delay).Cookie = e;
			}
		}

		void Kill (float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
		{
			Kill (timedEvent.Cookie as Entity);
		}

		protected virtual void Kill (Entity e)
		{
			var combat = e.Combat;
			if (combat == null) return;

			// With canDamageIgnored the unit takes one true-damage hit that is flagged as
			// ignorable, is not shown visually, and is credited to the master; otherwise
			// Combat.Kill is called directly with the master as the killer.
			if (canDamageIgnored) {
				combat.ReceiveDamage (new Combat.DamageData {
					TrueDamage = 10000000000, CanDamageIgnored = true, NoVisualization = true, Attacker = Skill.Master.Combat
				});
			} else {
				combat.Kill (Skill.Master.Combat);
			}
		}
	}
}
