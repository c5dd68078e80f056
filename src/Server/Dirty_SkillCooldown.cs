/*
 * Marks an entity's NextTimeAvailable float as changed on the server. It goes through an Entity or
 * IComponent overload that asserts and returns on null, then through a private id overload that
 * calls NOMServer.Instance.SetDirty<float> with a fixed constant.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_SkillCooldown
	{
		
		/// <summary>
		/// The time is not compared with any clock, so a value already in the past is forwarded as
		/// is.
		/// </summary>
		public static void NextTimeAvailable(Entity entity, float newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: NextTimeAvailable");
			if (entity == null)
			{
				return;
			}
			NextTimeAvailable(entity.Id, newValue);
		}

		public static void NextTimeAvailable(IComponent comp, float newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: NextTimeAvailable");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			NextTimeAvailable(comp.Entity.Id, newValue);
		}

		private static void NextTimeAvailable(int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float>(entityId, (ushort)42359, newValue);
		}
	}
}
