using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using System.Reflection;
using System.IO;
using Seltalia.Internal.Server;

namespace Seltalia.Server
{
	[RPCServerClass]
    public class NOMServer : IDisposable
	{
		#region Members
		Dictionary<int,List<SynchInfoServer>> allSynchItems = new Dictionary<int, List<SynchInfoServer>>();	// This is the total list of synch items on this server.
		Dictionary<int,HashSet<SynchInfoServer>> dirtySynchItems = new Dictionary<int, HashSet<SynchInfoServer>>();	// This is the list of all items that changed in the last frame.

		MemoryStream	memoryStream = null;
		BinaryWriter	outStream = null;
		#endregion


		public NOMServer()
		{
			LoggingBase<IComponent>.NetworkInfo(null, "NOMServer created");
			LoggingBase<IComponent>.Assert(Instance == null, "Cannot create NOMServer twice!");
			Instance = this;
			memoryStream = new MemoryStream();
			outStream = new BinaryWriter(memoryStream);
		}

		public static NOMServer Instance
		{
			get;
			private set;
		}
		
		public void Dispose()
		{
			LoggingBase<IComponent>.NetworkInfo(null, "NOMServer disposed");
			LoggingBase<IComponent>.Assert(Instance == this, "NOMServer.Dispose called but we're not registered as instance?");
			Instance = null;
			outStream.Close();
		}

		#region Private Functions
		void AddDirty( int entityID, SynchInfoServer item)
		{
			LoggingBase<IComponent>.Assert(item.IsDirty());
			HashSet<SynchInfoServer> set;
			if( !dirtySynchItems.TryGetValue( entityID, out set))
			{
				set = new HashSet<SynchInfoServer>();
				dirtySynchItems.Add( entityID, set);
			}
			set.Add( item);
		}


		List<SynchInfoServer> CreateSynchList( IComponent comp)
		{
			LoggingBase<IComponent>.Assert(RemotesServer.GetComponentSynchID(comp.GetType()) != 0);
			List<SynchInfoServer> list = new List<SynchInfoServer>();
			List<SynchInfoServer> items = RemotesServer.GetSynchInfoListForComponent( comp.GetType());

			try
			{
				if( items != null)
				{
					foreach( var item in items)
					{
						SynchInfoServer newItem = item.Clone(comp);
						newItem.CheckValueChange(); // this will initialize CurValue and CompleteValue with the initial values.
						list.Add(newItem);
					}
				}
			}
			catch(Exception ex)
			{
				LoggingBase<IComponent>.Error(ex);
			}

			return list;
		}
		#endregion
		
		#region Public Functions
		public void RegisterComponent( Entity entity, IEnumerable<IComponent> serverComponentList)
		{
			LoggingBase<IComponent>.Assert(entity != null);

			List<SynchInfoServer> synchInfoList;
			bool setInAllSynchItems = !allSynchItems.TryGetValue(entity.Id, out synchInfoList);
			if( setInAllSynchItems)
				synchInfoList = new List<SynchInfoServer>();
			

			int templateIndex = -1;
			bool onlyOnceChild = false;
			List<string> requirementList = new List<string>();
			List<ushort> synchIDList = new List<ushort>();
			foreach(IComponent comp in serverComponentList)
			{
				// it's possible that there are null components in the list if a component was destroyed after the python component created it
				if( comp == null)
					continue;

				// check if it's a prefab-reference (special comp. only for prefabs)
				if( comp is PrefabReference)
				{
					templateIndex = (comp as PrefabReference).TemplateIndex;
					onlyOnceChild = (comp as PrefabReference).OnlyOnceChild;
				}


				// check if we should auto-add components 
				foreach( var autoAdd in comp.GetType().GetCustomAttributesInHierarchy<AutoAddComponentAttribute>())
				{
					// auto adding server components is usually a mistake and we'd need to a lot of needless filtering to know what to add
					// (since often only the client side object needs to know the creation attributes).
					// therefore we currently do not allow automatically adding components on the server.
					if (typeof(IComponent).IsAssignableFrom(autoAdd.Requirement))
						continue;
					var clientStub = autoAdd.Requirement.GetCustomAttribute<RemoteStubForAttribute>();
					LoggingBase<IComponent>.Assert(clientStub != null, "Cannot AutoAddComponent({0}) to component: \"{1}\" - if you specify a client component, you have to use the R-Types (RemoteTypes)", autoAdd.Requirement, comp);
					if (clientStub != null)
						requirementList.Add(clientStub.ClassName);
				}

				// check if the component has synch attributes.
				{
					ushort synchID = RemotesServer.GetComponentSynchID(comp.GetType());
					if (synchID != 0)
					{
						DebugUtils.Assert(!synchIDList.Contains(synchID));

						var newSynchInfo = CreateSynchList(comp);

						foreach( var newSynch in newSynchInfo)
						{
							synchInfoList.Add(newSynch);
							AddDirty(entity.Id, newSynch);
						}

						synchIDList.Add(synchID);
					}
				}
			}


			if (setInAllSynchItems)
				allSynchItems.Add(entity.Id, synchInfoList);

			// check for prefab parent hierarchy
			List<Pair<int, string>> parentHierarchy = null;
			if (templateIndex != -1 && entity.Parent != null)
			{
				var curEnt = entity;
				parentHierarchy = new List<Pair<int, string>>();
				while( curEnt.Parent != null)
				{
					var cp = curEnt.Template.Name;
					parentHierarchy.Add(curEnt.Parent.Id,cp.Substring( cp.LastIndexOf('.')+1));
					curEnt = curEnt.Parent;
				}
				var reference = curEnt.Cmp<PrefabReference>();
				if (reference != null)
					templateIndex = reference.TemplateIndex;
			}

			// send the create entity command to the clients, with all information we have so far
			LoggingBase<IComponent>.AssertC(entity, entity.Template != null && entity.TemplateNonScene != null, "Entity {0} does not have a template ({1}) or non-scene template ({2})", entity, entity.Template, entity.TemplateNonScene);
			RNOMClient.ServerComponentCreated( entity.Id, entity.Owner, templateIndex, parentHierarchy, onlyOnceChild, entity.Template.Name, entity.TemplateNonScene.Name, synchIDList, requirementList);
		}
		
		public void UnregisterEntity(int entityID)
		{
			LoggingBase<IComponent>.Assert(entityID != 0);

			if (entityID < 0)
			{
				return;
			}

			if( allSynchItems.Remove(entityID))
			{
				HashSet<SynchInfoServer> testHashSet;
				if (dirtySynchItems.TryGetValue(entityID, out testHashSet))
				{
					// add those items to the stream that might have been dirty during
					// this frame but not yet serialized
					LoggingBase<IComponent>.Assert(memoryStream.Position == 0, "NOMServer.memoryStream.Position != 0");
					memoryStream.SetLength(0);
					SerializeSynchItems(testHashSet, outStream);
					if (memoryStream.Position > 0)
					{
						RNOMClient.SynchData(entityID, memoryStream.ToArray());
						memoryStream.SetLength(0);
					}
				}

				RNOMClient.ServerEntityDestroyed( entityID);
			}
			dirtySynchItems.Remove( entityID);
		}
		
		void SerializeSynchItems(HashSet<SynchInfoServer> synchItems, BinaryWriter outStream)
		{
			foreach(var synch in synchItems)
			{
				LoggingBase<IComponent>.Assert(synch.IsDirty());
				ProfilerShared.Start(ProfilerType.ServerSynch, synch.GetProfilerString());
				long prevWritten = -outStream.BaseStream.Position;
				synch.Serialize(outStream);
				prevWritten += outStream.BaseStream.Position;
				ProfilerShared.Stop(ProfilerType.ServerSynch, synch.GetProfilerString());
			}
		}





		public void Serialize()
		{
			if (dirtySynchItems.Count > 0)
			{
				ProfilerShared.Start(ProfilerType.ServerSynch);
				LoggingBase<IComponent>.Assert(memoryStream.Position == 0, "NOMServer.memoryStream.Position != 0");
				memoryStream.SetLength(0);
				foreach (var itemSet in dirtySynchItems)
				{
					Factory<int>.Instance.SerializeComplete(itemSet.Key, outStream, null);
					LoggingBase<IComponent>.Assert(itemSet.Value.Count <= ushort.MaxValue, "Entity [{0}] has to many dirty synch items: {1} > {2}", itemSet.Key, itemSet.Value.Count, ushort.MaxValue);
					Factory<ushort>.Instance.SerializeComplete((ushort)itemSet.Value.Count, outStream, null);
					SerializeSynchItems(itemSet.Value, outStream);
				}
				dirtySynchItems.Clear();
				RNOMClient.SynchData(0, memoryStream.ToArray());
				memoryStream.SetLength(0); // reset the stream
				ProfilerShared.Stop(ProfilerType.ServerSynch);
			}

			// send the "end of server frame" command to all clients, to notify them that
			// they can start simulating again
			if( AI.IsInitialized)
				RNOMClient.EndOfServerFrame( AI.FrameCount, AI.Time);
			else
				RNOMClient.EndOfServerFrame(0, 0f);
		}


		public void SendWholeState()
		{
		}
		
		#endregion

		#region Editor Only
#if UNITY_EDITOR
		/// <summary>
		/// Editor only method for setting components to dirty.
		/// Uses reflection to construct the generic type. Use with caution!!!!
		/// </summary>
		public void _EditorSetDirtyGeneric(int entityID, ushort synchID, object value, Type t)
		{
			List<SynchInfoServer> list;
			if( allSynchItems.TryGetValue( entityID, out list))
			{
				foreach( var item in list)
				{
					if( item.SynchID == synchID)
					{
						var newType = typeof(SynchItemServer<>).MakeGenericType(new Type[] {t});

						var method = newType.GetMethod("SetDirty");
						method.Invoke(item, new object[] { value });
						AddDirty(entityID, item);
						return; // we're done.
					}
				}
			}
		}
#endif
		#endregion

		/// <summary>
		/// Compares the synched members of the component (or only the one named, case-insensitive)
		/// with what was sent last and queues the changed ones.
		/// </summary>
		public void CheckDirty(IComponent component, string memberName = null)
		{
			List<SynchInfoServer> list;
			if (component.Entity == null || !allSynchItems.TryGetValue(component.Entity.Id, out list))
				return;
			foreach (var item in list)
			{
				if (!item.ImplMemberInfo.DeclaringType.IsInstanceOfType(component))
					continue;
				if (memberName != null && !string.Equals(item.ImplMemberInfo.Name, memberName, StringComparison.OrdinalIgnoreCase))
					continue;
				item.CheckValueChange();
				if (item.IsDirty())
					AddDirty(component.Entity.Id, item);
			}
		}

		public void SetDirty<T>(IComponent component, ushort synchID, T value)
		{
			SetDirty(component.Entity, synchID, value);
		}
		public void SetDirty<T>(Entity entity, ushort synchID, T value)
		{
			SetDirty(entity.Id, synchID, value);
		}
		public void SetDirty<T>(int entityID, ushort synchID, T value)
		{
			LoggingBase<IComponent>.Assert(synchID != 0);

			List<SynchInfoServer> list;
			if( allSynchItems.TryGetValue( entityID, out list))
			{
				foreach( var item in list)
				{
					if( item.SynchID == synchID)
					{
						((SynchItemServer<T>)item).SetDirty( value);
						AddDirty(entityID, item);
						return; // we're done.
					}
				}
			}
		}

		public void Update()
		{
			NOMServer.Instance.Serialize();
		}
    }
}
