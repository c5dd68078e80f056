/*
 * Ring menu item holding a constant, synchronised template that must carry a Room; its class
 * attribute auto-adds RBuildRoomItemClient.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    [AutoAddComponentAttribute(typeof(RBuildRoomItemClient))]
    public class BuildRoomItem : RingMenuItem
    {
        [NoSceneTemplatesAttribute, ConstantAttribute, EvilRequireComponent(typeof(Room)), PersistAttribute, SynchAttribute]
        public EntityTemplate room;

        public BuildRoomItem()
        {
        }
    }
}
