/*
 * Marks an entity's animation values as changed on the server, with one set of setters per value.
 * Each value has an Entity overload, an IComponent overload that works on the component's owning
 * entity, and a private overload that takes the entity id and makes the single call to the shared
 * NOMServer.Instance.SetDirty<T>. The public overloads assert and then return on null input, so
 * the id overload only receives ids read from non-null entities. No setter depends on another, so
 * they can be called in any order.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	/// <summary>
	/// Has no fields; every member is static, and the only state any of them touches is the
	/// NOMServer.Instance singleton.
	/// </summary>
	public class Dirty_ServerAnimation
	{
		
		public static void AllowIdleAnimation(Entity entity, bool newValue)
		{
			// Entity overloads call Logging.AssertC while IComponent overloads call
			// Logging.Assert; both receive the checked object and a message naming the value.
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AllowIdleAnimation");
			// If the assertion lets execution continue, this return is what stops entity.Id from
			// being read on a null entity and throwing.
			if (entity == null)
			{
				return;
			}
			AllowIdleAnimation(entity.Id, newValue);
		}

		/// <summary>
		/// The entity marked is comp.Entity, so calls from different components of one entity all
		/// mark that same entity.
		/// </summary>
		public static void AllowIdleAnimation(IComponent comp, bool newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: AllowIdleAnimation");
			// The short-circuit || reads comp.Entity only after comp is known to be non-null, and
			// a component with no owning entity is dropped like a null one.
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			AllowIdleAnimation(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// This overload is private, so every call comes through one of the two null-checked
		/// overloads; the id itself is not validated.
		/// </summary>
		private static void AllowIdleAnimation(int entityId, bool newValue)
		{
			// Each setter in this class passes a different ushort constant, so a copied setter
			// must get its own constant or two values would share one.
			NOMServer.Instance.SetDirty<bool>(entityId, (ushort)23828, newValue);
		}

		/// <summary>
		/// Only the owner is checked; newValue, the partner, may be null and is forwarded
		/// unchanged.
		/// </summary>
		public static void CurrentAnimationPartner(Entity entity, Entity newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentAnimationPartner");
			if (entity == null)
			{
				return;
			}
			CurrentAnimationPartner(entity.Id, newValue);
		}

		public static void CurrentAnimationPartner(IComponent comp, Entity newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentAnimationPartner");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			CurrentAnimationPartner(comp.Entity.Id, newValue);
		}

		private static void CurrentAnimationPartner(int entityId, Entity newValue)
		{
			// The type argument is Entity, so SetDirty receives the partner reference itself
			// rather than its Id.
			NOMServer.Instance.SetDirty<Entity>(entityId, (ushort)64656, newValue);
		}

		/// <summary>
		/// This has the same shape as CurrentAnimationPartner with its own constant, and a null
		/// dragged entity is passed on as given.
		/// </summary>
		public static void CurrentDragged(Entity entity, Entity newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentDragged");
			if (entity == null)
			{
				return;
			}
			CurrentDragged(entity.Id, newValue);
		}

		public static void CurrentDragged(IComponent comp, Entity newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentDragged");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			CurrentDragged(comp.Entity.Id, newValue);
		}

		private static void CurrentDragged(int entityId, Entity newValue)
		{
			NOMServer.Instance.SetDirty<Entity>(entityId, (ushort)11302, newValue);
		}

		public static void CurrentAnimationPartnerLookAt(Entity entity, bool newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CurrentAnimationPartnerLookAt");
			if (entity == null)
			{
				return;
			}
			CurrentAnimationPartnerLookAt(entity.Id, newValue);
		}

		public static void CurrentAnimationPartnerLookAt(IComponent comp, bool newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CurrentAnimationPartnerLookAt");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			CurrentAnimationPartnerLookAt(comp.Entity.Id, newValue);
		}

		private static void CurrentAnimationPartnerLookAt(int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool>(entityId, (ushort)57314, newValue);
		}

		/// <summary>
		/// The look-at target is an Entity and is not null-checked before it reaches
		/// SetDirty&lt;Entity&gt;.
		/// </summary>
		public static void ScriptLookAtTarget(Entity entity, Entity newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ScriptLookAtTarget");
			if (entity == null)
			{
				return;
			}
			ScriptLookAtTarget(entity.Id, newValue);
		}

		public static void ScriptLookAtTarget(IComponent comp, Entity newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ScriptLookAtTarget");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			ScriptLookAtTarget(comp.Entity.Id, newValue);
		}

		private static void ScriptLookAtTarget(int entityId, Entity newValue)
		{
			NOMServer.Instance.SetDirty<Entity>(entityId, (ushort)34715, newValue);
		}

		/// <summary>
		/// The string is not checked for null or empty; either one reaches SetDirty&lt;string&gt;
		/// unchanged.
		/// </summary>
		public static void SpecialAnimation(Entity entity, string newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SpecialAnimation");
			if (entity == null)
			{
				return;
			}
			SpecialAnimation(entity.Id, newValue);
		}

		public static void SpecialAnimation(IComponent comp, string newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: SpecialAnimation");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			SpecialAnimation(comp.Entity.Id, newValue);
		}

		private static void SpecialAnimation(int entityId, string newValue)
		{
			NOMServer.Instance.SetDirty<string>(entityId, (ushort)12760, newValue);
		}

		public static void SpecialAnimationOnce(Entity entity, bool newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SpecialAnimationOnce");
			if (entity == null)
			{
				return;
			}
			SpecialAnimationOnce(entity.Id, newValue);
		}

		public static void SpecialAnimationOnce(IComponent comp, bool newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: SpecialAnimationOnce");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			SpecialAnimationOnce(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// This is a bool like AllowIdleAnimation and CurrentAnimationPartnerLookAt, and nothing in
		/// this class resets it after use.
		/// </summary>
		private static void SpecialAnimationOnce(int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool>(entityId, (ushort)6265, newValue);
		}

		public static void GlobalAnimationSpeed(Entity entity, float newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: GlobalAnimationSpeed");
			if (entity == null)
			{
				return;
			}
			GlobalAnimationSpeed(entity.Id, newValue);
		}

		public static void GlobalAnimationSpeed(IComponent comp, float newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: GlobalAnimationSpeed");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			GlobalAnimationSpeed(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// Any float, including zero, negative values, NaN or infinity, is forwarded with no range
		/// check.
		/// </summary>
		private static void GlobalAnimationSpeed(int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float>(entityId, (ushort)58931, newValue);
		}

		/// <summary>
		/// This string value is handled like SpecialAnimation but passes its own constant.
		/// </summary>
		public static void AnimationAssignmentId(Entity entity, string newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AnimationAssignmentId");
			if (entity == null)
			{
				return;
			}
			AnimationAssignmentId(entity.Id, newValue);
		}

		public static void AnimationAssignmentId(IComponent comp, string newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: AnimationAssignmentId");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			AnimationAssignmentId(comp.Entity.Id, newValue);
		}

		private static void AnimationAssignmentId(int entityId, string newValue)
		{
			NOMServer.Instance.SetDirty<string>(entityId, (ushort)17279, newValue);
		}
	}
}
