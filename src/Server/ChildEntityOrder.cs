using UnityEngine;
using Seltalia.Shared;
namespace Seltalia.Server
{
    /// <summary>
    /// Order sensitive component. Used to separate the graphical aspects of an entity into child entities.
    /// Containing the children as well as order information about them
    /// </summary>
    public class ChildEntityOrder : IComponent
    {
        /// <summary>
        /// Name of a sibling child that this entity's child should be ordered before.
        /// </summary>
        [Persist][Constant] string beforeChild;
        public Entity Entity { get; private set; }
    }
}
