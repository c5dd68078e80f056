using System;
using System.Collections.Generic;
using Seltalia.Evil;
using Seltalia.Internal.Client;

using UnityEngine;


using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Client
{
    /// <summary>
    /// Every entity receives a component of this type as soon as it is
    /// synchronized. Because of this, this component is extended to do
    /// some automatic synchronizations:
    /// Each synchronized entity receives a InstanceData component,
    /// however this comeponent is not shared with the client. To be
    /// able to find the entity faster on the client, this class
    /// is used as a contact point
    /// </summary>
    public class EntityReference : EvilBehaviour
    {
        public delegate void OnOwnerChangedFn(EntityReference sender, OwnerEn oldOwner, OwnerEn newOwner);
        
        public event OnOwnerChangedFn OwnerChanged;
        
        /// <summary>
        /// The action that is called, when the enity goes from one terrain to another
        /// The second parameter is the new terrain
        /// </summary>
        public event Action<EntityReference, EvilTerrain> RegionChanged;

        /// <summary>
        /// This event gets fired any time the enitiy is teleported.
        /// Use this if you need to react to teleports in any way.
        /// </summary>
        public event Action OnTeleported;

        private List<Pair<SynchInfoClient, object>> synchFromCallbacks;
        SortedList<int, IClientPrefabInit> clientPrefabInits;

        /// <summary>
        /// Orders priorities but never reports two as equal, so several
        /// components may share the same priority.
        /// </summary>
        private class DuplicatePriorityComparer : IComparer<int>
        {
            public int Compare(int x, int y)
            {
                int result = x.CompareTo(y);
                return result == 0 ? 1 : result;
            }
        }

        /// <summary>
        /// The ID of the entity at the server.
        /// </summary>
        [SerializeField]
        private int _serverEntityId;
        [SerializeField]
        private OwnerEn owner;
        [SerializeField]
        public Template entityTemplate;

        /// <summary>
        /// This is used during destruction to decide if we should
        /// try to call World.Destroy again
        /// </summary>
        bool isBeingDestroyed;
        
        HashSet<Component> initializedComponents = new HashSet<Component>();

        public void PreInitialize(int serverEntityId, OwnerEn owner, string entityTemplateName, string nonSceneTemplateName)
        {
            Assert(this, serverEntityId != 0, "Cannot set serverID to 0: {0} (was: {1})", entityTemplateName, this.serverEntityId);
            Assert(this, this.serverEntityId == 0, "Can only set serverID once: [{0}] {1} (was: {2})", serverEntityId, entityTemplateName, this.serverEntityId);

            Assert(this, NOMClient.Instance.GetClientGameObject(serverEntityId) != null, "GameObject should have been already registered at NOM.Client for: [{0}] {1}", this.serverEntityId, entityTemplateName);
            
            this.owner = owner;
            this._serverEntityId = serverEntityId;
            this.entityTemplate = Template.Find(entityTemplateName);
        }
        
        /// <summary>
        /// The server's own object for this entity, when server and client share their game
        /// objects. The server keeps a world of its own here, so there is none: every entity
        /// reference initialises its synched components itself.
        /// </summary>
        public object Server { get { return null; } }

        public void Initialize()
        {
            foreach (var comp in GetComponents<MonoBehaviour>())
            {
                if (comp == null) continue;
                if (initializedComponents.Contains(comp)) continue;
                ComponentAdded(comp);
            }
        }

        public void CallCallbacks()
        {
            if (synchFromCallbacks != null)
            {
                foreach (Pair<SynchInfoClient, object> info in synchFromCallbacks)
                    info.First.CallCallback(info.Second);
            }
            if (clientPrefabInits != null)
            {
                foreach (var comp in clientPrefabInits)
                    comp.Value.OnClientPrefabInit();
            }

            synchFromCallbacks = null;
            clientPrefabInits = null;
        }

        public void ComponentAdded(Component newComp)
        {
            Assert(!initializedComponents.Contains(newComp), "Can this happen? Tell Sam");
            if (initializedComponents.Contains(newComp))
                return;

            if (RemotesClient.HasSynchFrom(newComp.GetType()))
            {
                initializedComponents.Add(newComp);
                if (synchFromCallbacks == null) synchFromCallbacks = new List<Pair<SynchInfoClient,object>>();
                NOMClient.Instance.RegisterSynchFrom(serverEntityId, newComp, synchFromCallbacks);
            }

            if (newComp is IClientPrefabInit)
            {
                initializedComponents.Add(newComp);
                ClientPrefabInitPriority prio = ClientPrefabInitPriority.Default;
                if (newComp is IClientPrefabInitPriorized)
                    prio = ((IClientPrefabInitPriorized)newComp).GetClientPrefabInitPriority();

                if (clientPrefabInits == null)
                    clientPrefabInits = new SortedList<int, IClientPrefabInit>(new DuplicatePriorityComparer());
                clientPrefabInits.Add((int)prio, (IClientPrefabInit)newComp);
            }
        }

        public int serverEntityId
        {
            get
            {
                return _serverEntityId;
            }
        }

        public OwnerEn Owner
        {
            get { return owner; }
            set
            {
                if (owner != value)
                {
                    var old = owner;
                    owner = value;
                    if (OwnerChanged != null)
                        OwnerChanged(this, old, value);
                }
            }
        }

        public static Template GetTemplate(Component c)
        {
            if (c == null)
                return null;
            var er = c.GetComponent<EntityReference>();
            return er == null ? null : er.entityTemplate;
        }

        [SynchFrom(46632, false)]
        private PosHead synchedLocation
        {
            set
            {
                if (gameObject.layer != 0)
                    transform.position = Picking.GetFloorPosition(new UnityEngine.Vector3(value.Position.X, 0, value.Position.Z));
                else
                    transform.position = Picking.GetGroundPosition(new UnityEngine.Vector3(value.Position.X, 0, value.Position.Z));

                transform.rotation = UnityEngine.Quaternion.Euler(0, value.Heading.Angle, 0);
            }
        }

        public void SetLocation(PosHead pos)
        {
            synchedLocation = pos;
        }

        [SynchFrom(46632, false)]
        private void SetLocationFromServer(PosHead oldLocation, PosHead location)
        {
            var newTerrain = EvilTerrain.GetTerrainContaining(location.Position);

            if (newTerrain != EvilTerrain.GetTerrainContaining(oldLocation.Position))
            {
                if (RegionChanged != null)
                    RegionChanged(this, newTerrain);
            }

            if (OnTeleported != null)
            {
                OnTeleported();
            }
        }

        [SynchFrom(20569, false)]
        private void OnParentChanged(GameObject newParent)
        {
        	if (newParent == null)
                transform.parent = null;
            else
            {
                transform.parent = newParent.transform;
                transform.position = newParent.transform.position;
            }
        }
        
        [RPCTarget(SpecialRPC.SetNewOwner)]
        private void SetNewOwner(OwnerEn owner)
        {
            Owner = owner;
        }

        public bool IsBeingDestroyed
        {
            get { return isBeingDestroyed; }
            set
            {
                Assert(value, "EntityReference.IsBeingDestroyed may never bet set to false.");
                isBeingDestroyed = value;
            }
        }

        protected override void EvilDestroy()
        {
            Assert(this, IsBeingDestroyed || !gameObject.activeInHierarchy, "You may not destroy a Server-And-Client GameObject in client code, only NOMClient is allowed to do that! ([{0}] {1}; template: {2})", serverEntityId, this, entityTemplate);

#if UNITY_EDITOR
            //If we are in the Editor and stopped app or WillChange we may NOT use IsValid!
            if (UnityEditor.EditorApplication.isPlaying
                && !UnityEditor.EditorApplication.isPlayingOrWillChangePlaymode
                && Seltalia.Server.World.Instance != null
                && Seltalia.Server.World.Instance.Get(_serverEntityId).IsValid())
            {
                Seltalia.Server.World.Destroy(Seltalia.Server.World.Instance.Get(_serverEntityId));
            }
#endif

			base.EvilDestroy();
        }
    }
}
