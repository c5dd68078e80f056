/*
 * Holds the client-side synchronized state of one networked entity: per-ID value items cloned from
 * registered templates, the IDs of its server components, and the bindings from client components'
 * SynchFrom members to those items. Incoming data is read as a sequence of a synch ID followed by
 * its payload; each item is created on first sight, deserialized, pushed into its bound members
 * and recorded in the caller's changed and to-notify collections. Components bound before their
 * item exists wait in a pending list until RescanSynchFroms attaches them. Auto-added component
 * names likewise wait until ClientGameObject is set and CreatePendingAutoAddComponents runs.
 */
using System.Collections.Generic;
using System.IO;
using Seltalia.Client;
using Seltalia.Shared;

namespace Seltalia.Internal.Client
{
  using Logging = LoggingBase<UnityEngine.Object>;

  internal class NetworkObjectData
  {
    internal readonly int EntityId;
    internal UnityEngine.GameObject ClientGameObject;

    /// <summary>
    /// Keyed by synch ID; each entry is a clone made for this entity by GetOrAddSynchItem.
    /// </summary>
    private Dictionary<ushort, SynchInfoClient> Values = new Dictionary<ushort, SynchInfoClient>();
    /// <summary>
    /// Filled by AddComponent and queried by HasComponent.
    /// </summary>
    private HashSet<ushort> ServerComponents = new HashSet<ushort>();
    /// <summary>
    /// Maps each synch ID to the ISynchDataUpdate components bound to it; created lazily on the
    /// first such registration.
    /// </summary>
    private Dictionary<ushort, HashSet<ISynchDataUpdate>> synchDataUpdateMap;

    /// <summary>
    /// Component names queued while ClientGameObject is still null.
    /// </summary>
    private List<string> pendingAutoAdd;
    /// <summary>
    /// SynchFrom bindings whose item has not arrived yet; RescanSynchFroms removes them once it
    /// exists.
    /// </summary>
    private List<Pair<UnityEngine.Component, SynchFromInfo>> pendingSynchFroms;

    internal NetworkObjectData(int entityId)
    {
      EntityId = entityId;
    }

    /// <summary>
    /// Non-null only while a single item is being deserialized.
    /// </summary>
    public static SynchInfoClient CurrentSynchItem { get; private set; }

    internal void AddComponent(ushort compSynchId)
    {
      ServerComponents.Add(compSynchId);
    }
    
    private SynchInfoClient GetOrAddSynchItem(ushort synchId)
    {
      Logging.Assert(synchId != 0);

      SynchInfoClient result;
      // An unknown ID logs a network error and returns null without caching anything.
      if (!Values.TryGetValue(synchId, out result))
      {
        var rawFrom = RemotesClient.GetSynchInfoClient(synchId);
        if (rawFrom == null)
        {
          Logging.NetworkError(EntityId, "Unknown SynchInfoClient [{0}]", RemotesClient.GetSynchInfoClientName(synchId));
        }
        else
        {
          Seltalia.Shared.ProfilerShared.Start(ProfilerType.ClientHandleRPC, "Clone SynchItem");

          // only clone synch infos; the cloned ones are stored as state for
          // this object.
          result = rawFrom.Clone();

          Seltalia.Shared.ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "Clone SynchItem");

          Values.Add(synchId, result);
        }
      }
      return result;
    }

    /// <summary>
    /// Returns null both for a missing ID and for an item of another value type, because the as
    /// cast fails.
    /// </summary>
    private SynchItemClient<T> GetSynchItemClient<T>(ushort synchId)
    {
      Logging.Assert(synchId != 0);

      SynchInfoClient result;
      if (!Values.TryGetValue(synchId, out result))
      {
        Logging.NetworkError(EntityId, "Unknown SynchInfoClient [{0}]", RemotesClient.GetSynchInfoClientName(synchId));
      }
      return result as SynchItemClient<T>;
    }

    public bool HasComponent(ushort compSynchID)
    {
      Logging.Assert(compSynchID != 0);

      return ServerComponents.Contains(compSynchID);
    }
    
    internal bool HasSynchItem(ushort synchID)
    {
      Logging.Assert(synchID != 0);

      return Values.ContainsKey(synchID);
    }
    
    internal T GetValue<T>(ushort synchID)
    {
      var synchItem = GetSynchItemClient<T>(synchID);
      // A missing or mistyped item yields default(T) instead of throwing.
      return synchItem != null ? synchItem.Value : default(T);
    }

    internal void AddAutoAddComponent(string compName)
    {
      if (ClientGameObject == null)
      {
        // add to list and wait until ClientGameObject is set before adding it
        // (see CreatePendingAutoAddComponents()).
        if (pendingAutoAdd == null) { pendingAutoAdd = new List<string>(); }
        // The name is queued as given; type lookup and duplicate checks happen when the queue is
        // flushed.
        pendingAutoAdd.Add(compName);
      }
      else
      {
        // add component directly (is already set).
        var compType = TypeUtils.Get(compName, true);
        // Names that do not resolve to a type are dropped silently.
        if (compType == null)
        {
          return;
        }
        if (ClientGameObject.GetComponent(compType) != null)
        {
          // only add if not already existing
          return;
        }
        ClientGameObject.AddComponent(compType);
      }
    }

    internal void CreatePendingAutoAddComponents()
    {
      Logging.AssertC(EntityId, ClientGameObject != null,
              "You may not call CreatePendingAutoAddComponents before you created the client GameObject.");

      if (pendingAutoAdd == null)
      {
        return;
      }

      // ClientGameObject is now set, so each call takes the direct path; clearing the list
      // afterwards makes a second call a no-op.
      for (var i = 0; i < pendingAutoAdd.Count; i++)
      {
        AddAutoAddComponent(pendingAutoAdd[i]);
      }
      pendingAutoAdd = null;
    }

    // -------------------------------------------------------------------------
    // SynchFrom methods:
    // -------------------------------------------------------------------------

    internal void RescanSynchFroms(HashSet<ISynchDataUpdate> componentsToNotify, HashSet<SynchInfoClient> pendingCallbacks)
    {
      if (pendingSynchFroms == null)
      {
        return;
      }

      var callbacks = new List<Pair<SynchInfoClient, object>>();
      // The loop runs backwards because entries are removed with RemoveAt during the loop, which
      // keeps the unvisited indices stable.
      for (var i = pendingSynchFroms.Count - 1; i >= 0; i--)
      {
        var synchFrom = pendingSynchFroms[i];
        var component = synchFrom.First;
        var info = pendingSynchFroms[i].Second;
        SynchInfoClient synchItem;
        if (Values.TryGetValue(info.SynchID, out synchItem))
        {
          try
          {
            var obj = synchItem.RegisterSynchFrom(component, info.MemberInfo);
            if (obj != null)
            {
              Pair.Add(callbacks, synchItem, obj);
              pendingCallbacks.Add(synchItem);
            }
          }
          catch (System.Exception ex)
          {
            string msg = string.Format("Error calling RegisterSynchFrom on item: [{0}] {1} (ClientType: {2})",
                                       synchItem.SynchID, synchItem.Name, synchItem.ClientType.Name);
            Logging.Error(component, Utils.ModifyMessage(ex, msg));
          }
          // The entry is removed even if RegisterSynchFrom threw, so a failing binding is not
          // retried.
          pendingSynchFroms.RemoveAt(i);

          var synchDataUpdate = component as ISynchDataUpdate;
          if (synchDataUpdate != null)
          {
            componentsToNotify.Add(synchDataUpdate);
          }
        }
      }

      // Callbacks run only after all pending bindings are attached.
      foreach (var callback in callbacks)
      {
        callback.First.CallCallback(callback.Second);
      }
    }

    /// <summary>
    /// Returns false if any mandatory member's item is missing. Missing items, mandatory or not,
    /// are queued as pending; existing ones are bound at once, and any returned object is queued in
    /// callbacks for the caller to invoke.
    /// </summary>
    internal bool RegisterSynchFrom(UnityEngine.Component clientComponent, List<Pair<SynchInfoClient, object>> callbacks, HashSet<ISynchDataUpdate> componentsToNotify, HashSet<SynchInfoClient> pendingCallbacks)
    {
      bool allMandatoryFieldsAvailable = true;
      var synchFromList = RemotesClient.GetSynchFromListForComponent(clientComponent.GetType());
      foreach (var local in synchFromList)
      {
        // A zero ID fails the assert and is then skipped regardless.
        Logging.Assert(local.SynchID != 0);
        if (local.SynchID == 0)
        {
          continue;
        }

        // The component is mapped for every synch ID it reads, including pending ones, so it is
        // notified when that data arrives later.
        var synchDataUpdate = clientComponent as ISynchDataUpdate;
        if (synchDataUpdate != null)
        {
          if (synchDataUpdateMap == null)
          {
            synchDataUpdateMap = new Dictionary<ushort, HashSet<ISynchDataUpdate>>();
          }
          HashSet<ISynchDataUpdate> dataUpdates;
          if (!synchDataUpdateMap.TryGetValue(local.SynchID, out dataUpdates))
          {
            dataUpdates = new HashSet<ISynchDataUpdate>();
            synchDataUpdateMap.Add(local.SynchID, dataUpdates);
          }
          dataUpdates.Add(synchDataUpdate);
          componentsToNotify.Add(synchDataUpdate);
        }

        SynchInfoClient synchItem;
        if (!Values.TryGetValue(local.SynchID, out synchItem))
        {
          if (pendingSynchFroms == null)
          {
            pendingSynchFroms = new List<Pair<UnityEngine.Component, SynchFromInfo>>();
          }

          Pair.Add(pendingSynchFroms, clientComponent, local);
            
          if (local.Mandatory)
          {
            Logging.NetworkWarn(EntityId,
                        "Missing mandatory [SynchFrom({0})]{1}.{2} in {3}", 
                        RemotesClient.GetSynchInfoClientName(local.SynchID),
                        local.MemberInfo.DeclaringType.Name, 
                        local.MemberInfo.Name, 
                        clientComponent.GetType().Name);

            allMandatoryFieldsAvailable = false;
          }
          // Mandatory-ness only affects the return value; the binding is retried by
          // RescanSynchFroms either way.
          continue;
        }
        else
        {
          try
          {
            var obj = synchItem.RegisterSynchFrom(clientComponent, local.MemberInfo);
            if (obj != null)
            {
              Pair.Add(callbacks, synchItem, obj);
              pendingCallbacks.Add(synchItem);
            }
          }
          catch (System.Exception ex)
          {
            string msg = string.Format("Error calling RegisterSynchFrom on item: [{0}] {1} (ClientType: {2})",
                                       synchItem.SynchID, synchItem.Name, synchItem.ClientType.Name);
            Logging.Error(clientComponent, Utils.ModifyMessage(ex, msg));
          }
        }
      }
      return allMandatoryFieldsAvailable;
    }

    /// <summary>
    /// Reads one item: a ushort ID, then that item's payload. Deserializing comes before
    /// SetSynchFrom, so bound members receive the new value.
    /// </summary>
    internal void Deserialize(BinaryReader inStream, List<Pair<NetworkObjectData, SynchInfoClient>> changedSynchItems, HashSet<ISynchDataUpdate> componentsToNotify)
    {
      var synchId = Factory<ushort>.Instance.Deserialize(inStream);
      var synchItem = GetOrAddSynchItem(synchId);
            
      CurrentSynchItem = synchItem;
      Logging.NetworkDebug(EntityId, "Deserialize SynchItem: {0} (id: {1})", synchItem.Name, synchItem.SynchID);

      ProfilerShared.Start(ProfilerType.ClientHandleRPC, "Deserialize SynchItem");
      synchItem.Deserialize(inStream);
      ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "Deserialize SynchItem");

      ProfilerShared.Start(ProfilerType.ClientHandleRPC, "SetSynchFrom");
      synchItem.SetSynchFrom();
      ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "SetSynchFrom");

      ProfilerShared.Start(ProfilerType.ClientHandleRPC, "list stuff");

      // The caller collects changed items across entities, which is why the pair carries this
      // object.
      Pair.Add(changedSynchItems, this, synchItem);
      if (synchDataUpdateMap != null)
      {
        HashSet<ISynchDataUpdate> dataUpdates;
        if (synchDataUpdateMap.TryGetValue(synchId, out dataUpdates))
        {
          foreach (var dataUpdate in dataUpdates)
          {
            componentsToNotify.Add(dataUpdate);
          }
        }
      }
      ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "list stuff");
      CurrentSynchItem = null;
    }

    // Deserialize stream of synchitems (as found in RPCs).
    internal void Deserialize(byte[] data, List<Pair<NetworkObjectData, SynchInfoClient>> changedSynchItems, HashSet<ISynchDataUpdate> componentsToNotify)
    {
      // Null data is a no-op; otherwise items are read until the stream is exhausted, so an empty
      // array reads nothing.
      if (data == null)
      {
        return;
      }

      ProfilerShared.Start(ProfilerType.ClientHandleRPC, "SynchData.Deserialize");
      using (var memoryStream = new MemoryStream(data))
      {
        using (var binaryReader = new BinaryReader(memoryStream))
        {
          // The loop relies on each item consuming exactly its own bytes.
          while (memoryStream.Position < memoryStream.Length)
          {
            Deserialize(binaryReader, changedSynchItems, componentsToNotify);
          }
        }
      }
      ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "SynchData.Deserialize");
    }

    /// <summary>
    /// Reads a known number of items from a shared stream, which may hold more data after them.
    /// </summary>
    internal void Deserialize(int synchItemCount, BinaryReader inStream, List<Pair<NetworkObjectData, SynchInfoClient>> changedSynchItems, HashSet<ISynchDataUpdate> componentsToNotify)
    {
      ProfilerShared.Start(ProfilerType.ClientHandleRPC, "SynchData.Deserialize");
      for (var i = 0; i < synchItemCount; i++)
      {
        Deserialize(inStream, changedSynchItems, componentsToNotify);
      }
      ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "SynchData.Deserialize");
    }
  }
}
