using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server.ConsoleUtils
{
	public static partial class S
	{
		/// <summary>
		/// Cheat: gives the owner currency, stored in the first room built from roomTemplate, or
		/// spread over all storages when there is no such room; what does not fit becomes loot.
		/// </summary>
		public static void AddCurrency<T>(OwnerEn owner, string roomTemplate, float amount) where T : CurrencyManagerBase
		{
			T manager = (T)ManagerComponentHelper.GetInstance(owner, typeof(T), false);
			if (manager == null)
				return;
			EntityTemplate template = EntityFactory.Instance.GetEntityTemplate(roomTemplate);
			Room room = World.CmpList<Room>(owner).FirstOrDefault(r => r.Entity.TemplateNonScene == template);
			if (room != null)
				manager.AddToRoomOrCreateLoot(amount, room.Entity.Area.Center);
			else
				manager.AddOrCreateLootGlobal(amount);
		}
	}
}
