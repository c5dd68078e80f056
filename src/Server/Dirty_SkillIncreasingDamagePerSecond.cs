/*
 * Marks an entity's list of applied damage stages as changed on the server. An Entity or
 * IComponent overload asserts and returns on null, then a private id overload hands the list to
 * NOMServer.Instance.SetDirty with a fixed constant.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_SkillIncreasingDamagePerSecond
	{
		
		/// <summary>
		/// Only the owner is checked; a null or empty list of stages is forwarded unchanged.
		/// </summary>
		public static void AppliedStages(Entity entity, System.Collections.Generic.List<Seltalia.Shared.DamageStage> newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: AppliedStages");
			if (entity == null)
			{
				return;
			}
			AppliedStages(entity.Id, newValue);
		}

		public static void AppliedStages(IComponent comp, System.Collections.Generic.List<Seltalia.Shared.DamageStage> newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: AppliedStages");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			AppliedStages(comp.Entity.Id, newValue);
		}

		private static void AppliedStages(int entityId, System.Collections.Generic.List<Seltalia.Shared.DamageStage> newValue)
		{
			NOMServer.Instance.SetDirty<System.Collections.Generic.List<Seltalia.Shared.DamageStage>>(entityId, (ushort)27286, newValue);
		}
	}
}
