/*
 * A room with efficiency that holds only its entity and no logic.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    internal class Graveyard : IComponent, IRoom, IRoomWithEfficiency
    {
        public Entity Entity { get; private set; }
    }
}
