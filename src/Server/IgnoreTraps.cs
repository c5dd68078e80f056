using Seltalia.Shared;

namespace Seltalia.Server
{
    /// <summary>
    /// Entities with components of this type won't trigger traps.
    /// </summary>
    [Constant]
    class IgnoreTraps : IComponent
    {
        /// <summary>
        /// Marker component. It has no data.
        /// </summary>
        public Entity Entity { get; private set; }
    }
}
