/*
 * Applies a template's component values to an affected unit, or to every valid member of its raid
 * if it belongs to one.
 */
using Seltalia;
using Seltalia.Server;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class SkillApplyTemplateToAllMembersOfRaid : SkillComponent
	{
		[Persist] EntityTemplate template;

		[Persist] bool onlyIfEnemy;

		public override void OnEntityAffected (Entity e)
		{
			if (template == null) return;
			// With onlyIfEnemy set, units that are not hostile to the skill master are skipped.
			if (onlyIfEnemy && !Combat.AreEnemies(Skill.Master, e)) return;

			var raidMember = e.Cmp<RaidMember>();
			if (raidMember != null) {
				foreach (RaidMember member in raidMember.Members) {
					if (member.IsValid ()) {
						Apply (member.Entity);
					}
				}
			} else {
				Apply (e);
			}
		}

		/// <summary>
		/// Each template component is applied onto the entity's matching component, which is added
		/// first if missing; one SerializationContext is shared by all components in a single
		/// apply.
		/// </summary>
		void Apply (Entity e)
		{
			var serializationContext = new SerializationContext ();
			foreach (var component in template.CmpList ()) {
				var instance = e.Cmp (component.ComponentType);
				if (instance == null) instance = e.Add (component.ComponentType);
				component.Apply (instance, serializationContext);
			}
		}
	}
}
