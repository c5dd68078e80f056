/*
 * Stores a player's RTS selection groups by slot, each holding entity ids and a subselection
 * string. An RPC creates or overwrites a slot, and ReplaceEntityInSelections swaps one entity's id
 * for another's in every slot.
 */
namespace Seltalia.Server
{
	using System.Collections.Generic;
	using System.Linq;
	using Seltalia.Shared;

	public class RTSSelectionManager : ManagerComponent<RTSSelectionManager>
	{
		[Hidden]
		[Persist]
		[Synch]
		private List<RTSSelectionEntry> storedSelectionEntries = new List<RTSSelectionEntry>();

		[RPCTarget]
		private void SetRtsSelection(int slot, List<Entity> entities, string subselection)
		{
			// A null entity is stored as id 0.
			int[] entityIds = entities.Select(e => e == null ? 0 : e.Id).ToArray();

			foreach (var entry in storedSelectionEntries)
			{
				// An existing slot is overwritten in place, so this method never adds a second
				// entry for a slot.
				if (entry.Slot == slot)
				{
					entry.Entities = entityIds;
					entry.SubSelection = subselection;

					return;
				}
			}

			// Not found, so add
			storedSelectionEntries.Add(new RTSSelectionEntry()
			{
				Slot = slot,
				Entities = entityIds,
				SubSelection = subselection
			});
		}

		public void ReplaceEntityInSelections(Entity oldEntity, Entity newEntity)
		{
			bool changed = false;

			foreach (var entry in storedSelectionEntries)
			{
				for (int i = 0; i < entry.Entities.Length; i++)
				{
					if (entry.Entities[i] == oldEntity.Id)
					{
						entry.Entities[i] = newEntity.Id;
						changed = true;
					}
				}
			}

			// Only sends the dirty update when at least one id was replaced.
			if (changed)
			{
				Dirty_RTSSelectionManager.StoredSelectionEntries(this, this.storedSelectionEntries);
			}
		}
	}
}
