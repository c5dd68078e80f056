/*
 * Marks an entity's chosen chain targets as changed on the server. A null-checked Entity or
 * IComponent overload forwards the entity id to a private overload, which calls
 * NOMServer.Instance.SetDirty with a fixed constant.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_SkillTargetChain
	{
		
		/// <summary>
		/// Targets are held as Combat objects, and neither the list nor its elements are checked
		/// before SetDirty.
		/// </summary>
		public static void ChoosenTargets(Entity entity, System.Collections.Generic.List<Combat> newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ChoosenTargets");
			if (entity == null)
			{
				return;
			}
			ChoosenTargets(entity.Id, newValue);
		}

		public static void ChoosenTargets(IComponent comp, System.Collections.Generic.List<Combat> newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ChoosenTargets");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			ChoosenTargets(comp.Entity.Id, newValue);
		}

		private static void ChoosenTargets(int entityId, System.Collections.Generic.List<Combat> newValue)
		{
			NOMServer.Instance.SetDirty<System.Collections.Generic.List<Combat>>(entityId, (ushort)250, newValue);
		}
	}
}
