using System.Linq;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A value of the horde's resource panel: the local player's gold or mana with its capacity,
	/// or how many of one kind of unit the player has.
	/// </summary>
	public class PlayerStatsUpdaterHorde : EvilBehaviour, IEvilUpdate
	{
		public enum ResourceType
		{
			Gold,
			Mana,
			PopulationLimit,
			Bratlings,
			Goblins,
			Nagas,
			Orcs,
			Trolls,
		}

		public ResourceType resourceType;
		[SerializeField] Object label;

		public virtual void EvilUpdate()
		{
			var stats = ManagerBehaviour<PlayerStatsClient>.Instance;
			if (stats == null)
				return;
			string text;
			switch (resourceType)
			{
				case ResourceType.Gold:
					text = Mathf.RoundToInt(stats.Gold) + " / " + Mathf.RoundToInt(stats.GoldCapacity);
					break;
				case ResourceType.Mana:
					text = Mathf.RoundToInt(stats.Mana) + " / " + Mathf.RoundToInt(stats.MaxMana);
					break;
				case ResourceType.PopulationLimit:
					text = UnitClient.Get(OwnerClient.Myself).Count() + " / " + stats.MonsterSpawnCount;
					break;
				default:
					// The unit type is the resource's name in the singular, e.g. "Goblin".
					var type = resourceType.ToString().TrimEnd('s');
					text = UnitTypeClient.CountEnabled(type, OwnerClient.Myself).ToString();
					break;
			}
			new UpgradeToTMPro(label).s_text(text);
		}
	}
}
