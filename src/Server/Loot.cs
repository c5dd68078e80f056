using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// A loot bag lying in the world: an amount of one currency that workers bring to the storage
	/// rooms of its currency manager.
	/// </summary>
	[EvilRequireComponent(typeof(Location))]
	[EvilRequireComponent(typeof(WorkerCollectible))]
	public class Loot : IComponent, IValidatableObject
	{
		[Persist, Synch]
		private float current;

		/// <summary>
		/// The manager type without its "Manager" suffix, e.g. "Treasure" or "Spell".
		/// </summary>
		[Persist, Synch]
		private string lootResourceType;

		public Entity Entity { get; private set; }

		public float Current
		{
			get { return current; }
			set { ServerUtils.Set(this, 22579, ref current, value); }
		}

		public Type ResourceManagerType
		{
			get { return string.IsNullOrEmpty(lootResourceType) ? null : typeof(CurrencyManagerBase).Assembly.GetType(typeof(CurrencyManagerBase).Namespace + "." + lootResourceType + "Manager"); }
			set
			{
				string name = value == null ? null : value.Name;
				if (name != null && name.EndsWith("Manager"))
					name = name.Substring(0, name.Length - "Manager".Length);
				ServerUtils.Set(this, 17846, ref lootResourceType, name);
			}
		}

		/// <summary>
		/// The currency manager of the bag's owner that stores this loot, or null.
		/// </summary>
		public CurrencyManagerBase Manager
		{
			get
			{
				Type type = ResourceManagerType;
				if (type == null || Entity.Owner == OwnerEn.Invalid)
					return null;
				return ManagerComponentHelper.GetInstance(Entity.Owner, type, false) as CurrencyManagerBase;
			}
		}
	}
}
