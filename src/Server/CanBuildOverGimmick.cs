using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Can receive a ComponentDefinition "CanBuildOverGimmick" and this will allow
	/// to build on a Tile that already has a Gimmick on it.
	/// </summary>
	internal class CanBuildOverGimmick : IComponent, IComponentSynch
	{
        /// <summary>
        /// Carries no data; only whether an entity has it matters.
        /// </summary>
        public Entity Entity { get; private set; }
    }
}
