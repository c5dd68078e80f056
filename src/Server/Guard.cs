/*
 * Lists the entities a combat unit guards; Guarded fills and empties the list, and FlagPole reads
 * it to ignore its own guards.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
    [Hidden]
    [EvilRequireComponent(typeof(Combat))]
    public class Guard : IComponent
    {
        [Persist]
        public List<Entity> GuardThis = new List<Entity>();

        public Entity Entity { get; private set; }
    }
}
