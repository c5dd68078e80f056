/*
 * Marks five throne-room values of an entity as changed on the server: two global::PosHead
 * positions, a Location, a bool and an int tier. Each value has an Entity overload, an IComponent
 * overload that uses the component's owning entity, and a private id overload. The public ones
 * assert and return early on null, so the id overload only sees ids of non-null entities. Every id
 * overload makes a single call to the shared NOMServer.Instance.SetDirty<T> with a ushort constant
 * that no other setter here uses.
 */
namespace Seltalia.Server
{
	using Seltalia.Server;
	using Seltalia.Shared;
	using UnityEngine;

	public class Dirty_ThroneRoom
	{
		
		/// <summary>
		/// PosHead is resolved from the global namespace, as Pos is in the other setters, and the
		/// value is forwarded without checks.
		/// </summary>
		public static void DungeonHeartLocation(Entity entity, global::PosHead newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: DungeonHeartLocation");
			if (entity == null)
			{
				return;
			}
			DungeonHeartLocation(entity.Id, newValue);
		}

		public static void DungeonHeartLocation(IComponent comp, global::PosHead newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: DungeonHeartLocation");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			DungeonHeartLocation(comp.Entity.Id, newValue);
		}

		private static void DungeonHeartLocation(int entityId, global::PosHead newValue)
		{
			NOMServer.Instance.SetDirty<global::PosHead>(entityId, (ushort)55404, newValue);
		}

		/// <summary>
		/// TheLord is passed as a Location, not an Entity, and whatever Location is given reaches
		/// SetDirty unchanged.
		/// </summary>
		public static void TheLord(Entity entity, Location newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: TheLord");
			if (entity == null)
			{
				return;
			}
			TheLord(entity.Id, newValue);
		}

		public static void TheLord(IComponent comp, Location newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: TheLord");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			TheLord(comp.Entity.Id, newValue);
		}

		private static void TheLord(int entityId, Location newValue)
		{
			NOMServer.Instance.SetDirty<Location>(entityId, (ushort)16955, newValue);
		}

		/// <summary>
		/// HideTheLord is a separate bool value, so setting it does not touch the TheLord value;
		/// the two are marked by independent calls.
		/// </summary>
		public static void HideTheLord(Entity entity, bool newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: HideTheLord");
			if (entity == null)
			{
				return;
			}
			HideTheLord(entity.Id, newValue);
		}

		public static void HideTheLord(IComponent comp, bool newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: HideTheLord");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			HideTheLord(comp.Entity.Id, newValue);
		}

		private static void HideTheLord(int entityId, bool newValue)
		{
			NOMServer.Instance.SetDirty<bool>(entityId, (ushort)19481, newValue);
		}

		/// <summary>
		/// The int tier has no range check, so zero or negative tiers are forwarded as is.
		/// </summary>
		public static void Tier(Entity entity, int newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: Tier");
			if (entity == null)
			{
				return;
			}
			Tier(entity.Id, newValue);
		}

		public static void Tier(IComponent comp, int newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: Tier");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			Tier(comp.Entity.Id, newValue);
		}

		/// <summary>
		/// Both parameters are int, but this overload is private, so outside code cannot call it
		/// with an entity id by mistake.
		/// </summary>
		private static void Tier(int entityId, int newValue)
		{
			NOMServer.Instance.SetDirty<int>(entityId, (ushort)48845, newValue);
		}

		/// <summary>
		/// PraiseCenter and DungeonHeartLocation both call SetDirty&lt;global::PosHead&gt;, and
		/// only the constant tells the two calls apart.
		/// </summary>
		public static void PraiseCenter(Entity entity, global::PosHead newValue)
		{
			Logging.AssertC(entity, entity != null, "Cannot SetDirty on a null entity: PraiseCenter");
			if (entity == null)
			{
				return;
			}
			PraiseCenter(entity.Id, newValue);
		}

		public static void PraiseCenter(IComponent comp, global::PosHead newValue)
		{
			Logging.Assert(comp, comp != null && comp.Entity != null, "Cannot SetDirty on a null comp/comp.Entity: PraiseCenter");
			if (comp == null || comp.Entity == null)
			{
				return;
			}
			PraiseCenter(comp.Entity.Id, newValue);
		}

		private static void PraiseCenter(int entityId, global::PosHead newValue)
		{
			NOMServer.Instance.SetDirty<global::PosHead>(entityId, (ushort)60124, newValue);
		}
	}
}
