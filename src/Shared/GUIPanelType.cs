/*
 * GUI panels identified in one byte, from resources to the region panel.
 */
namespace Seltalia.Shared {
	public enum GUIPanelType : byte {
	ResourcesPanel,
	Gold,
	Mana,
	Bratling,
	Goblin,
	Naga,
	Orc,
	Troll,
	PopulationLimit,
	OutsideMiniMap,
	DungeonMiniMap,
	RegionPanel
}
}
