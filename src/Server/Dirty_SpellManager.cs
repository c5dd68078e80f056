/*
 * Marks an entity's Mana, MaxMana and CarryMax float values as changed on the server. Each value
 * passes through an Entity or IComponent overload that asserts and returns on null. It then
 * reaches a private id overload that calls NOMServer.Instance.SetDirty<float> with its own
 * constant.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_SpellManager
	{
		
		/// <summary>
		/// Mana is not clamped to MaxMana here; each value is marked on its own, so changing both
		/// takes two separate calls.
		/// </summary>
		public static void Mana(Entity entity, float newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Mana");
			if (entity == null)
			{
				return;
			}
			Mana(entity.Id, newValue);
		}

		public static void Mana(IComponent comp, float newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Mana");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			Mana(comp.Entity.Id, newValue);
		}

		private static void Mana(int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float>(entityId, (ushort)33072, newValue);
		}

		public static void MaxMana(Entity entity, float newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: MaxMana");
			if (entity == null)
			{
				return;
			}
			MaxMana(entity.Id, newValue);
		}

		public static void MaxMana(IComponent comp, float newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: MaxMana");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			MaxMana(comp.Entity.Id, newValue);
		}

		private static void MaxMana(int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float>(entityId, (ushort)65090, newValue);
		}

		/// <summary>
		/// CarryMax shares the float type with the mana values, and only the constant in its id
		/// overload differs.
		/// </summary>
		public static void CarryMax(Entity entity, float newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: CarryMax");
			if (entity == null)
			{
				return;
			}
			CarryMax(entity.Id, newValue);
		}

		public static void CarryMax(IComponent comp, float newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: CarryMax");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			CarryMax(comp.Entity.Id, newValue);
		}

		private static void CarryMax(int entityId, float newValue)
		{
			NOMServer.Instance.SetDirty<float>(entityId, (ushort)51378, newValue);
		}
	}
}
