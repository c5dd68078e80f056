/*
 * Defers all damage to the end of the effect. Deal only records targets, and OnEntityUnaffected
 * drops those that left. OnEnd hits each remaining one once: full damage within
 * radiusForNonPrimaryDamage of the skill position, nonPrimaryDamage beyond it, with a Custom1
 * event per hit.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;

	public class SkillDamageAtEndOfEffect : SkillDamage
	{
		[Persist, Hidden]
		private HashSet<Entity> affected;

		[Persist]
		private float radiusForNonPrimaryDamage = 0.6f;


		public override void OnEnd()
		{
			base.OnEnd();

			Pos selectionCenter = this.Skill.Data.Position;
			HashSet<Entity> entities = this.affected;
			// Cleared before dealing, so a second OnEnd call hits nothing.
			this.affected = null;
			if (entities != null)
			{
				foreach (Entity entity in entities)
				{
					float dist = selectionCenter.Distance(entity.Location.Position);
					Damage dam = dist > this.radiusForNonPrimaryDamage ? this.nonPrimaryDamage : this.damage;
					// base.Deal bypasses the recording override below and actually applies damage.
					base.Deal(entity, dam);
					REffectStageReceiver.TriggerEvent(this.Skill, SkillEvent.Custom1);
				}
			}
		}

		/// <summary>
		/// The passed damage is discarded; OnEnd chooses primary or non-primary by distance, not by
		/// main target.
		/// </summary>
		protected override void Deal(Entity target, Damage dam)
		{
			if (this.affected == null)
			{
				this.affected = new HashSet<Entity>();
			}
			this.affected.Add(target);
		}

		public override void OnEntityUnaffected(Entity e)
		{
			if (this.affected != null)
			{
				this.affected.Remove(e);
			}
		}
	}
}
