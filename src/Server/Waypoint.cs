/*
 * Component holding the entity it belongs to, settable only inside the class.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class Waypoint : IComponent, IValidatableObject
    {
        public Entity Entity { get; private set; }
    }
}
