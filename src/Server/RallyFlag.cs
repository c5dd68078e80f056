/*
 * Marks a rally position for its owner, with RallyRange as the radius units gather within. On
 * creation it caches the first Teleport whose area contains the flag's tile as ExitTeleport, which
 * CanBeRallied uses to send units through. The field is not serialized, so only OnEndCreate fills
 * it.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    //--------------------------------------------------------------------------
    [EvilRequireComponent(typeof(Location))]
    public class RallyFlag : IComponent, IComponentCreationCallback, IValidatableObject
    {
        [Persist, EditorRadius("0,1,1"), AllowSceneViewOnlyTemplate, Constant]
        public float RallyRange = 3.5f;

        [NonSerialized]
        public Teleport ExitTeleport;

        //----------------------------------------------------------------------
        public Entity Entity { get; private set; }

        //----------------------------------------------------------------------
        public void OnEndCreate(bool isNewCreated)
        {
            var tile = Entity.Location.Tile;
            ExitTeleport = World.CmpList<Teleport>().FirstOrDefault(t => t.Entity.Area != null && t.Entity.Area.Contains(tile));
        }
    }
}
