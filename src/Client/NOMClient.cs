/*
 * Keeps the client-side record of server entities, keyed by server entity id, and routes network
 * messages into it. Static RPC targets forward component-creation, entity-removal and synch-data
 * messages to the single live Instance. Deserializing synch data fills three queues: changed synch
 * items, components to notify and pending callbacks. Each queue is drained and cleared by its own
 * method. Entities whose client object needs its EntityReference set up are collected in a set
 * that SynchNewEntityReferences walks and CallbackForNewEntityReferences walks again and then
 * clears. Dispose or OnServerShutdown destroys all tracked client objects and empties the record.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Internal.Client;
using System.IO;
using Seltalia.Shared;
using static Seltalia.Shared.NetworkShared;
using Debug = LoggingBase<UnityEngine.Object>;

namespace Seltalia.Client
{
    [RPCClientClass]
    public class NOMClient : IDisposable
    {
        /// <summary>
        /// Per-entity state keyed by server entity id. Entries are created lazily by
        /// GetOrAddNetworkObjectData, removed when the server removes the entity, and cleared on
        /// shutdown.
        /// </summary>
        private Dictionary<int, NetworkObjectData> networkObjects = new Dictionary<int, NetworkObjectData>();

        /// <summary>
        /// Filled during Deserialize and emptied by CallSynchItemCallbacks. The pair keeps the
        /// owning entity so an exception message can name it.
        /// </summary>
        private List<Pair<NetworkObjectData, SynchInfoClient>> changedSynchItems = new List<Pair<NetworkObjectData, SynchInfoClient>>();

        /// <summary>
        /// A set, so a component whose several synch items change in one batch still receives
        /// OnAfterPropertySynch only once per flush.
        /// </summary>
        private HashSet<ISynchDataUpdate> componentsToNotify = new HashSet<ISynchDataUpdate>();

        /// <summary>
        /// Entities whose client object still needs its EntityReference initialised and rescanned.
        /// Only CallbackForNewEntityReferences clears it, so both processing methods see the same
        /// entries.
        /// </summary>
        private HashSet<NetworkObjectData> createdPrefabs = new HashSet<NetworkObjectData>();

        //SynchFroms
        private HashSet<SynchInfoClient> pendingCallbacks = new HashSet<SynchInfoClient>();

        /// <summary>
        /// Registers this object as the static Instance that every RPC target forwards to; the
        /// assertion flags construction while another instance is still registered.
        /// </summary>
        public NOMClient()
        {
            Debug.NetworkInfo(null, "NOMClient created");
            Debug.Assert(Instance == null, "Cannot create NOMClient twice!");
            Instance = this;
        }

        /// <summary>
        /// Null before construction and after Dispose; the static RPC handlers dereference it
        /// directly.
        /// </summary>
        public static NOMClient Instance { get; private set; }

        /// <summary>
        /// RPC entry point that hands all creation arguments unchanged to the instance method.
        /// </summary>
        [RPCTarget(SpecialRPC.ComponentCreated)]
        private static void ServerComponentCreated(int entityID, OwnerEn owner, int templateIndex, List<Pair<int, string>> childIdChain, bool onlyOnceChild, string entityTemplateName, string nonSceneTemplateName, List<ushort> createdServerComponents, List<string> autoAddClientComponents)
        {
            Instance.ReceiveServerComponentCreatedMessage(entityID, owner, templateIndex, childIdChain, onlyOnceChild, entityTemplateName, nonSceneTemplateName, createdServerComponents, autoAddClientComponents);
        }

        [RPCTarget(SpecialRPC.EntityDestroyed)]
        private static void ServerEntityDestroyed(int entityID)
        {
            Instance.ReceiveServerEntityRemovedMessage(entityID);
        }

        [RPCTarget(SpecialRPC.SynchData)]
        private static void SynchData(int entityID, byte[] data)
        {
            Instance.ReceiveSynchDataMessage(entityID, data);
        }

        /// <summary>
        /// Records the server's frame number and time at the end of each server frame; this is the
        /// only entry point here that does not touch entity state.
        /// </summary>
        [RPCTarget(SpecialRPC.EndOfServerFrame)]
        private static void EndOfServerFrame(int serverFrameNumber, float serverTime)
        {
            ServerTime.SetServerTime(serverFrameNumber, serverTime);
        }

        [RPCTarget(SpecialRPC.ServerInitialized)]
        private static void ServerInitialized()
        {
        }

        /// <summary>
        /// Instance is unregistered first. Shutdown handling runs only when entities are still
        /// tracked, so disposing an empty client just unregisters.
        /// </summary>
        public void Dispose()
        {
            Debug.NetworkInfo(null, "NOMClient disposed");
            Debug.Assert(Instance == this, "NOMClient.Dispose called but we're not registered as instance?");
            Instance = null;
            //must be called so that all components which need it know that their server counterpart has been destroyed
            if (networkObjects.Count > 0)
                OnServerShutdown();
        }

        /// <summary>
        /// Evaluated lazily over the live dictionary, so enumerating it while entities are added or
        /// removed throws an InvalidOperationException.
        /// </summary>
        public IEnumerable<int> _EditorAllEntityIds
        {
            get { return networkObjects.Select(n => n.Value.EntityId); }
        }

        /// <summary>
        /// Creates and stores an empty entry on first use of an id, so later messages for that id
        /// find the same object.
        /// </summary>
        private NetworkObjectData GetOrAddNetworkObjectData(int entityID)
        {
            NetworkObjectData data;
            if (!networkObjects.TryGetValue(entityID, out data))
            {
                Debug.NetworkDebug(entityID, "Adding Entity: {0}", entityID);
                data = new NetworkObjectData(entityID);
                networkObjects.Add(entityID, data);
            }
            return data;
        }

        /// <summary>
        /// Unlike the GetOrAdd variant, an unknown id logs an error naming the current RPC and
        /// synch item, then returns null; callers must handle null.
        /// </summary>
        private NetworkObjectData GetNetworkObjectData(int entityId)
        {
            NetworkObjectData data;
            if (!networkObjects.TryGetValue(entityId, out data))
                Debug.NetworkError(entityId, "NOMClient.GetNetworkObjectData: Unknown EntityId: [{0}] CurrentRPC: {1} CurrentSynchItem: {2}", entityId, RpcPacket.CurrentRpc, NetworkObjectData.CurrentSynchItem);
            return data;
        }

        /// <summary>
        /// Id 0 stands for no entity and returns null without logging an error.
        /// </summary>
        public GameObject GetClientGameObject(int entityId)
        {
            if (entityId == 0)
                return null;

            NetworkObjectData data = GetNetworkObjectData(entityId);
            return data == null ? null : data.ClientGameObject;
        }

        /// <summary>
        /// Creates the entry if the object arrives before any server message for that id.
        /// </summary>
        public void SetClientGameObject(int entityID, GameObject clientGameObject)
        {
            var data = GetOrAddNetworkObjectData(entityID);
            data.ClientGameObject = clientGameObject;

            //to fix issues with taking over items (where auto-add component arrive before 
            //the clientside entity is resolved, we trigger a recheck here once the client
            //obect becomes "known"
            data.CreatePendingAutoAddComponents();
        }

        /// <summary>
        /// Id 0 is ignored silently; an unknown non-zero id logs through GetNetworkObjectData and
        /// adds nothing.
        /// </summary>
        public void AddAutoAddComponent(int entityId, string compName)
        {
            if (entityId == 0)
                return;
            NetworkObjectData data = GetNetworkObjectData(entityId);
            if (data != null)
                data.AddAutoAddComponent(compName);
        }

        /// <summary>
        /// Null or empty name lists and id 0 return before any lookup, so they never produce an
        /// unknown-id error.
        /// </summary>
        public void AddAutoAddComponents(int entityId, List<string> compNames)
        {
            if (entityId == 0 || compNames == null || compNames.Count == 0)
                return;

            NetworkObjectData data = GetNetworkObjectData(entityId);
            if (data == null)
                return;
            for (int i = 0; i < compNames.Count; i++)
                data.AddAutoAddComponent(compNames[i]);
        }

        public bool HasNetworkObject(int entityID)
        {
            return networkObjects.ContainsKey(entityID);
        }

        /// <summary>
        /// Uses TryGetValue directly, so an unknown id yields false without the error log that
        /// GetNetworkObjectData would write.
        /// </summary>
        public bool HasComponent(int entityID, ushort compSynchID)
        {
            NetworkObjectData data;
            networkObjects.TryGetValue(entityID, out data);
            return data != null && data.HasComponent(compSynchID);
        }

        public bool HasSynchItem(int entityID, ushort synchID)
        {
            NetworkObjectData data;
            networkObjects.TryGetValue(entityID, out data);
            return data != null && data.HasSynchItem(synchID);
        }

        /// <summary>
        /// An unknown entity yields default(T), for example 0 for int or null for a reference type,
        /// after the error log.
        /// </summary>
        public T GetValue<T>(GameObject entity, ushort synchID)
        {
            int id = entity.GetServerEntityId();
            NetworkObjectData data = GetNetworkObjectData(id);

            return data != null ? data.GetValue<T>(synchID) : default(T);
        }

        /// <summary>
        /// Server components are registered on the entry before DungeonInitializer runs, so the
        /// initializer can already see them through the entry.
        /// </summary>
        public void ReceiveServerComponentCreatedMessage(int entityID, OwnerEn owner, int templateIndex, List<Pair<int, string>> childIdChain, bool onlyOnceChild, string entityTemplateName, string nonSceneTemplateName, List<ushort> createdServerComponents, List<string> autoAddClientComponents)
        {
            NetworkObjectData data = GetOrAddNetworkObjectData(entityID);

            foreach (ushort compSynchID in createdServerComponents)
            {
                Debug.NetworkDebug(entityID, "Component created: {0}", compSynchID);
                data.AddComponent(compSynchID);
            }

            DungeonInitializer.OnServerComponentCreated(entityID, owner, templateIndex, childIdChain, onlyOnceChild, entityTemplateName, nonSceneTemplateName, autoAddClientComponents);

            // Checked only after the initializer call, so a client object attached during that
            // call is also queued for reference setup.
            if (data.ClientGameObject != null)
                createdPrefabs.Add(data);
        }

        /// <summary>
        /// Queues the entity whether or not it has a client object yet; entries without one are
        /// skipped later.
        /// </summary>
        public void ReInitEntityRef(EntityReference entityRef)
        {
            NetworkObjectData data = GetOrAddNetworkObjectData(entityRef.serverEntityId);
            createdPrefabs.Add(data);
        }

        /// <summary>
        /// First pass over the queued entities. It makes sure each client object has an initialised
        /// EntityReference, then rescans its synch sources. Each entity has its own try/catch, so
        /// one failure is logged and the rest still run. The queue is left intact for
        /// CallbackForNewEntityReferences.
        /// </summary>
        public void SynchNewEntityReferences()
        {
            foreach (NetworkObjectData data in createdPrefabs)
            {
                if (data.ClientGameObject == null)
                    continue;

                try
                {
                    Debug.Assert(data.ClientGameObject.GetComponent<EntityReference>() != null);

                    //Client-only objects are not inited. So do this first
                    var entityRef = data.ClientGameObject.GetOrAddComponent<EntityReference>();
                    if (entityRef.Server == null)
                        entityRef.Initialize();
                    data.RescanSynchFroms(componentsToNotify, pendingCallbacks);
                }
                catch (Exception ex)
                {
                    Debug.Error(ex);
                }
            }
        }

        /// <summary>
        /// Second pass over the same queue: fires the reference callbacks, rescans synch sources
        /// again, and then empties the queue. Entities that failed are dropped with it.
        /// </summary>
        public void CallbackForNewEntityReferences()
        {
            foreach (NetworkObjectData data in createdPrefabs)
            {
                if (data.ClientGameObject == null)
                    continue;

                try
                {
                    data.ClientGameObject.GetComponent<EntityReference>().CallCallbacks();
                    data.RescanSynchFroms(componentsToNotify, pendingCallbacks);
                }
                catch (Exception ex)
                {
                    Debug.Error(ex);
                }
            }
            createdPrefabs.Clear();
        }

        /// <summary>
        /// Marks the reference as being destroyed before the object goes away. A PostponeDeletion
        /// component takes over the deletion instead of an immediate Destroy. The dictionary entry
        /// is removed right away in both cases.
        /// </summary>
        public void ReceiveServerEntityRemovedMessage(int entityID)
        {
            Debug.NetworkDebug(entityID, "Entity removed: {0}", entityID);
            var data = GetNetworkObjectData(entityID);
            if (data.ClientGameObject != null)
            {
                EntityReference entityRef = data.ClientGameObject.GetComponent<EntityReference>();
                entityRef.IsBeingDestroyed = true;

                PostponeDeletion deletion = data.ClientGameObject.GetComponent<PostponeDeletion>();
                if (deletion != null)
                    deletion.OnServerDelete();
                else
                    UnityEngine.Object.Destroy(data.ClientGameObject);
            }
            networkObjects.Remove(entityID);
        }

        //This method is called every client frame to update all synched data.
        public void ReceiveSynchDataMessage(int entityID, byte[] data)
        {
            // Entity id 0 marks a batched payload: records of an int entity id, a ushort
            // synch-item count and then the items, repeated until the stream ends. For example,
            // records for entities 5 and 9 are read one after the other in a single pass.
            if (entityID == 0)
            {
                using (MemoryStream ms = new MemoryStream(data))
                using (BinaryReader dataReader = new BinaryReader(ms))
                {
                    // The loop ends only at the stream's end, so each record's items must be fully
                    // consumed for the next id to be read correctly.
                    while (ms.Position < ms.Length)
                    {
                        int id = Factory<int>.Instance.Deserialize(dataReader);
                        Debug.NetworkDebug(id, "SynchData: {0}", id);
                        NetworkObjectData networkObject = GetNetworkObjectData(id);
                        ushort size = Factory<ushort>.Instance.Deserialize(dataReader);
                        // size counts synch items, not bytes: an unknown id's items are read into a
                        // throwaway object so the next record starts at the right position.
                        (networkObject ?? new NetworkObjectData(id)).Deserialize(size, dataReader, changedSynchItems, componentsToNotify);
                    }
                }
            }
            else
            {
                // A single-entity payload holds only that entity's data, so an unknown id can be
                // dropped after the error log without upsetting any later read.
                Debug.NetworkDebug(entityID, "SynchData: {0}", entityID);
                NetworkObjectData networkObject = GetNetworkObjectData(entityID);
                if (networkObject != null)
                    networkObject.Deserialize(data, changedSynchItems, componentsToNotify);
            }
        }

        /// <summary>
        /// Each changed item's callbacks run inside their own try/catch. The exception message is
        /// extended with the synch id, name and entity before it is logged, and later items still
        /// run.
        /// </summary>
        public void CallSynchItemCallbacks()
        {
            foreach (Pair<NetworkObjectData, SynchInfoClient> pair in changedSynchItems)
            {
                try
                {
                    pair.Second.CallCallbacks();
                }
                catch (Exception ex)
                {
                    Utils.ModifyMessage(ex, null, string.Format("Exception calling callbacks for Synch: [{0}] {1} (Entity: [{2}] {3})", pair.Second.SynchID, pair.Second.Name, pair.First.EntityId, pair.First.ClientGameObject));
                    Debug.Error(ex);
                }
            }

            // Cleared only after every callback has run, so each change is reported once per
            // flush.
            changedSynchItems.Clear();
        }

        /// <summary>
        /// Gives each pending synch source one update, then empties the set. The set is refilled
        /// only through the RescanSynchFroms and RegisterSynchFrom calls that receive it.
        /// </summary>
        public void UpdatePendingSynchFroms()
        {
            foreach (SynchInfoClient info in pendingCallbacks)
                //the SynchInfoClient will remove the item if it is no longer pending
                info.UpdatePending();

            pendingCallbacks.Clear();
        }

        /// <summary>
        /// Each queued component gets one OnAfterPropertySynch call; the set is then cleared for
        /// the next batch.
        /// </summary>
        public void CallOnAfterPropertySynch()
        {
            foreach (ISynchDataUpdate item in componentsToNotify)
                item.OnAfterPropertySynch();
            componentsToNotify.Clear();
        }

        /// <summary>
        /// Marks and destroys every tracked client object, skipping entries that have none. A
        /// single try/catch wraps the whole loop, so an exception stops the remaining destroys, but
        /// the dictionary is still cleared afterwards.
        /// </summary>
        public void OnServerShutdown()
        {
            Debug.NetworkInfo(null, "NOMClient.OnServerShutdown()");
            try
            {
                foreach (KeyValuePair<int, NetworkObjectData> networkObject in networkObjects)
                {
                    NetworkObjectData netObj = networkObject.Value;
                    if (netObj.ClientGameObject == null)
                        continue;

                    EntityReference entityRef = netObj.ClientGameObject.GetComponent<EntityReference>();
                    entityRef.IsBeingDestroyed = true;

                    // Unlike server-side removal, PostponeDeletion is not consulted here: every
                    // client object is destroyed directly.
                    UnityEngine.Object.Destroy(netObj.ClientGameObject);
                }
            }
            catch (Exception ex)
            {
                Utils.ModifyMessage(ex, "Exception calling NOMClient.OnServerShutdown()");
                Debug.Error(ex);
            }

            networkObjects.Clear();
        }

        //Methods used if a component has SynchFroms

        // The SynchInfoClient for the specified synch item must already be registered.
        public void RegisterSynchFrom(int entityID, Component clientComponent, List<Pair<SynchInfoClient, object>> callbacks)
        {
            // An unknown entity logs an error and registers nothing; otherwise the entry receives
            // the shared notify and pending sets so the later flush methods pick up the new
            // callbacks.
            NetworkObjectData data = GetNetworkObjectData(entityID);
            if (data == null)
                return;

            data.RegisterSynchFrom(clientComponent, callbacks, componentsToNotify, pendingCallbacks);
        }

        #region Sub-Types

        /// <summary>
        /// Callback signature that receives the previous and the new value of a synched item.
        /// </summary>
        public delegate void OnValueChangedHandler<T>(T oldValue, T newValue);

        #endregion
    }
}
