/*
 * Marks an entity's UseBow flag as changed on the server. The Entity and IComponent overloads drop
 * null input after asserting, and the private id overload passes the bool with its fixed constant
 * to NOMServer.Instance.SetDirty<bool>.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_SkeletonFight
	{
		
		public static void UseBow(Entity entity, bool newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: UseBow");
			if (entity == null)
			{
				return;
			}
			UseBow(entity.Id, newValue);
		}

		public static void UseBow(IComponent comp, bool newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: UseBow");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			UseBow(comp.Entity.Id, newValue);
		}

		private static void UseBow(int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool>(entityId, (ushort)43918, newValue);
		}
	}
}
