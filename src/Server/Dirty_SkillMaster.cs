/*
 * Marks an entity's list of Skill objects as changed on the server. A null-checked Entity or
 * IComponent overload forwards the entity id to a private overload, which calls
 * NOMServer.Instance.SetDirty with a fixed constant.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_SkillMaster
	{
		
		public static void Skills(Entity entity, System.Collections.Generic.List<Skill> newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Skills");
			if (entity == null)
			{
				return;
			}
			Skills(entity.Id, newValue);
		}

		public static void Skills(IComponent comp, System.Collections.Generic.List<Skill> newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Skills");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			Skills(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// The list reference is passed exactly as given, and a null or empty list is not filtered
		/// out.
		/// </summary>
		private static void Skills(int entityId, System.Collections.Generic.List<Skill> newValue)
		{
			NOMServer.Instance.SetDirty<System.Collections.Generic.List<Skill>>(entityId, (ushort)701, newValue);
		}
	}
}
