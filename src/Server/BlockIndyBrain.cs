/*
 * Marks entities that can stop a moving TrapIndyBrain; Radius zero means same tile.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class BlockIndyBrain : IComponent
    {
        #region Persist

        [Persist, Hidden]
        public float Radius;

        #endregion

        public Entity Entity { get; private set; }
    }
}
