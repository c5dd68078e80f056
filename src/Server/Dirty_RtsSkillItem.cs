/*
 * Reports changes to two values of an entity to NOMServer.Instance: the EntityTemplate stored as
 * SkillTemplate and the EffectsLoca list of SkillLocaEffect. For each value, the Entity and
 * component overloads return early on null input and otherwise forward the entity id to a private
 * overload. That private overload calls SetDirty with a constant of its own.
 */
using System.Collections.Generic;

namespace Seltalia.Server
{
	public class Dirty_RtsSkillItem
	{
		
		public static void SkillTemplate(Entity entity, EntityTemplate newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SkillTemplate");
			if (entity == null) { return; }
			
			SkillTemplate(entity.Id, newValue);
		}

		public static void SkillTemplate(IComponent comp, EntityTemplate newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: SkillTemplate");
			if (comp == null || comp.Entity == null) { return; }
			
			SkillTemplate(comp.Entity.Id, newValue);
		}

		private static void SkillTemplate(int entityId, EntityTemplate newValue) {
			NOMServer.Instance.SetDirty(entityId, 8400, newValue);
		}
		
		
		public static void EffectsLoca(Entity entity, List<Seltalia.Shared.SkillLocaEffect> newValue) {
			global::LoggingBase<IComponent>.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: EffectsLoca");
			if (entity == null) { return; }
			
			EffectsLoca(entity.Id, newValue);
		}

		/// <summary>
		/// A component whose Entity is null is rejected here, along with a null component, so no id
		/// lookup is attempted for it.
		/// </summary>
		public static void EffectsLoca(IComponent comp, List<Seltalia.Shared.SkillLocaEffect> newValue) {
			global::LoggingBase<IComponent>.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: EffectsLoca");
			if (comp == null || comp.Entity == null) { return; }
			
			EffectsLoca(comp.Entity.Id, newValue);
		}

		private static void EffectsLoca(int entityId, List<Seltalia.Shared.SkillLocaEffect> newValue) {
			NOMServer.Instance.SetDirty(entityId, 56680, newValue);
		}
		
	}
}
