/*
 * Base for skill components that decide, entity by entity, whether an entity is affected, with
 * optional hooks for watching an entity for changes.
 */
using UnityEngine;

namespace Seltalia.Server
{
	public abstract class SkillEntityFilter : SkillComponent
	{
		public abstract bool IsAffected(Entity entity);

		public virtual void RegisterEntityChanges(Entity e) {}
		public virtual void UnregisterEntityChanges(Entity e) {}
	}
}
