/*
 * Marks an entity's movement type, server position and slap or knockback velocity as changed on
 * the server. Each value goes through an Entity or IComponent overload that asserts and returns on
 * null. It then reaches a private overload that passes the entity id, a fixed ushort constant and
 * the value to NOMServer.Instance.SetDirty<T>.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_ServerNavAgent
	{
		
		/// <summary>
		/// The enum value is not checked against defined members, so an integer cast to
		/// MovementTypesEn outside them is forwarded as is.
		/// </summary>
		public static void Movement(Entity entity, Seltalia.Shared.MovementTypesEn newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Movement");
			if (entity == null)
			{
				return;
			}
			Movement(entity.Id, newValue);
		}

		public static void Movement(IComponent comp, Seltalia.Shared.MovementTypesEn newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Movement");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			Movement(comp.Entity.Id, newValue);
		}

		private static void Movement(int entityId, Seltalia.Shared.MovementTypesEn newValue)
		{
			NOMServer.Instance.SetDirty<Seltalia.Shared.MovementTypesEn>(entityId, (ushort)56440, newValue);
		}

		public static void ServerPosition(Entity entity, global::Pos newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ServerPosition");
			if (entity == null)
			{
				return;
			}
			ServerPosition(entity.Id, newValue);
		}

		public static void ServerPosition(IComponent comp, global::Pos newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ServerPosition");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			ServerPosition(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// ServerPosition and SlapOrKnockbackVelocity both call SetDirty&lt;global::Pos&gt;, and
		/// only the constant differs between the two calls.
		/// </summary>
		private static void ServerPosition(int entityId, global::Pos newValue)
		{
			NOMServer.Instance.SetDirty<global::Pos>(entityId, (ushort)23190, newValue);
		}

		/// <summary>
		/// A velocity is carried in a Pos here and is forwarded without any check.
		/// </summary>
		public static void SlapOrKnockbackVelocity(Entity entity, global::Pos newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: SlapOrKnockbackVelocity");
			if (entity == null)
			{
				return;
			}
			SlapOrKnockbackVelocity(entity.Id, newValue);
		}

		public static void SlapOrKnockbackVelocity(IComponent comp, global::Pos newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: SlapOrKnockbackVelocity");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			SlapOrKnockbackVelocity(comp.Entity.Id, newValue);
		}

		private static void SlapOrKnockbackVelocity(int entityId, global::Pos newValue)
		{
			NOMServer.Instance.SetDirty<global::Pos>(entityId, (ushort)10692, newValue);
		}
	}
}
