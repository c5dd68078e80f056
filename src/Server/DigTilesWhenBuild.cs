using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Used for gimmicks like the ventilation, which take a few tiles of DungeonGround and generate the standard AreaLootComponentDefinition-Loot.
    /// </summary>
    internal class DigTilesWhenBuild : IComponent, IComponentCreationCallback
    {
        public Entity Entity { get; private set; }

        /// <summary>
        /// Only freshly built entities dig; loading a saved one leaves the tiles alone.
        /// </summary>
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                TileManager manager = null;
                foreach (var tile in this.Entity.GetAllTouchedTiles())
                {
                    if (manager == null)
                    {
                        // The manager comes from the first touched tile and is then reused for all
                        // the others.
                        manager = tile.GetTileManager();
                    }
                    if (manager != null)
                    {
                        // Each touched tile is removed and gives loot, with this entity as the
                        // source.
                        manager.DestroyTileAndCreateLoot(this.Entity, tile);
                    }
                }
            }
        }
    }
}
