/*
 * Marks an entity's position and height as changed on the server through
 * NOMServer.Instance.SetDirty<T>. Each value has an Entity overload and an IComponent overload
 * that reject null input and then call a private id-based overload holding the value's fixed
 * constant.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_ServerEvilHand
	{
		
		public static void Position(Entity entity, global::Pos newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Position");
			if (entity == null)
			{
				return;
			}
			Position(entity.Id, newValue);
		}

		/// <summary>
		/// Uses the id of the component's owning entity, and a component with no entity is
		/// rejected.
		/// </summary>
		public static void Position(IComponent comp, global::Pos newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Position");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			Position(comp.Entity.Id, newValue);
		}

		private static void Position(int entityId, global::Pos newValue)
		{
			// Pos is resolved from the global namespace so that no Seltalia type of the same name
			// is picked up.
			NOMServer.Instance.SetDirty<global::Pos>(entityId, (ushort)57745, newValue);
		}

		public static void Height(Entity entity, float newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Height");
			if (entity == null)
			{
				return;
			}
			Height(entity.Id, newValue);
		}

		public static void Height(IComponent comp, float newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Height");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			Height(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// The float height is passed without range checks, so zero or negative values reach
		/// SetDirty unchanged.
		/// </summary>
		private static void Height(int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float>(entityId, (ushort)54159, newValue);
		}
	}
}
