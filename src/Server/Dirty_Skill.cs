/*
 * Marks four skill values of an entity as changed on the server: two flags, a projectile speed and
 * a multi-selection cast mode. Every value has an Entity overload, an IComponent overload that
 * resolves to the owning entity, and a private id overload. The public ones assert and return on
 * null, so the id overload always receives an id from a non-null entity. Each id overload makes
 * one call to NOMServer.Instance.SetDirty<T> with the value's own ushort constant.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_Skill
	{
		
		/// <summary>
		/// IsRunning and IsAutoCast are both bool values, and calling one in place of the other
		/// still compiles, so the method name is the only thing that separates them.
		/// </summary>
		public static void IsRunning(Entity entity, bool newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsRunning");
			if (entity == null)
			{
				return;
			}
			IsRunning(entity.Id, newValue);
		}

		public static void IsRunning(IComponent comp, bool newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: IsRunning");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			IsRunning(comp.Entity.Id, newValue);
		}

		private static void IsRunning(int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool>(entityId, (ushort)24984, newValue);
		}

		public static void IsAutoCast(Entity entity, bool newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: IsAutoCast");
			if (entity == null)
			{
				return;
			}
			IsAutoCast(entity.Id, newValue);
		}

		public static void IsAutoCast(IComponent comp, bool newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: IsAutoCast");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			IsAutoCast(comp.Entity.Id, newValue);
		}

		private static void IsAutoCast(int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool>(entityId, (ushort)36053, newValue);
		}

		/// <summary>
		/// ProjectileSpeed is forwarded with no range check, so zero or a negative speed reaches
		/// SetDirty&lt;float&gt; unchanged.
		/// </summary>
		public static void ProjectileSpeed(Entity entity, float newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: ProjectileSpeed");
			if (entity == null)
			{
				return;
			}
			ProjectileSpeed(entity.Id, newValue);
		}

		public static void ProjectileSpeed(IComponent comp, float newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: ProjectileSpeed");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			ProjectileSpeed(comp.Entity.Id, newValue);
		}

		private static void ProjectileSpeed(int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float>(entityId, (ushort)65025, newValue);
		}

		public static void MultiSelectionCastMode(Entity entity, Seltalia.Shared.SkillMultiSelectionCastModeEn newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MultiSelectionCastMode");
			if (entity == null)
			{
				return;
			}
			MultiSelectionCastMode(entity.Id, newValue);
		}

		public static void MultiSelectionCastMode(IComponent comp, Seltalia.Shared.SkillMultiSelectionCastModeEn newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: MultiSelectionCastMode");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			MultiSelectionCastMode(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// The enum is passed as its declared type rather than as an int, so SetDirty&lt;T&gt; is
		/// called with SkillMultiSelectionCastModeEn as T.
		/// </summary>
		private static void MultiSelectionCastMode(int entityId, Seltalia.Shared.SkillMultiSelectionCastModeEn newValue)
		{
			NOMServer.Instance.SetDirty<Seltalia.Shared.SkillMultiSelectionCastModeEn>(entityId, (ushort)54130, newValue);
		}
	}
}
