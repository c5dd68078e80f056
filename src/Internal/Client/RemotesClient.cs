using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seltalia.Client;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Internal.Server;
using UnityEngine;

namespace Seltalia.Internal.Client
{
	/// <summary>
	/// Client mirror of RemotesServer, built once by reflection over the client classes: RPC ids to
	/// the client's [RPCTarget] methods, synch ids to prototype SynchInfoClients, and per component
	/// type the members marked [SynchFrom].
	/// A server stub sends a client method under id FirstGameServerToClientRPC + (hash of
	/// "Class.Method" modulo 4096), unless its [RPCTarget] names a SpecialRPC.
	/// </summary>
	public static class RemotesClient
	{
		private static bool IsInitialized;
		private static readonly object initLock = new object();
		private static Dictionary<ushort, Internal.Shared.RPCTargetInfo> rpcTargetInfos = new Dictionary<ushort, Internal.Shared.RPCTargetInfo>();
		private static Dictionary<ushort, SynchInfoClient> synchInfos = new Dictionary<ushort, SynchInfoClient>();
		private static Dictionary<Type, List<SynchFromInfo>> synchFromMap = new Dictionary<Type, List<SynchFromInfo>>();

		private const BindingFlags DeclaredMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

		/// <summary>
		/// The string hash the RPC ids were made with (h = 31 * h + c over the characters).
		/// </summary>
		private static uint NameHash(string name)
		{
			uint h = 0;
			foreach (char c in name)
				h = unchecked(h * 31 + c);
			return h;
		}

		private static bool IsClientClass(Type type)
		{
			return type.IsDefined(typeof(RPCClientClassAttribute), false) || typeof(Component).IsAssignableFrom(type)
				|| type.Namespace == "Seltalia.Client" || type.Namespace == "Seltalia.Internal.Client";
		}

		private static IEnumerable<Type> AllTypes()
		{
			try
			{
				return typeof(RemotesClient).Assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				return ex.Types.Where(t => t != null);
			}
		}

		/// <summary>
		/// Repeat calls return at once.
		/// </summary>
		public static void InitClient()
		{
			// Callers on other threads wait here until the tables are complete.
			lock (initLock)
			{
				if (IsInitialized)
					return;
				IsInitialized = true;

				// The type each synch id arrives as: from the client members bound to it, otherwise
				// from the server member registered under it.
				var synchTypes = new Dictionary<ushort, KeyValuePair<string, Type>>();
				foreach (Type type in AllTypes())
				{
					if (!IsClientClass(type))
						continue;
					foreach (MemberInfo member in type.GetMembers(DeclaredMembers))
					{
						var method = member as MethodInfo;
						var rpcTarget = method == null ? null : (RPCTargetAttribute)Attribute.GetCustomAttribute(method, typeof(RPCTargetAttribute), false);
						if (rpcTarget != null)
						{
							string rpcName = type.Name + "." + method.Name;
							ushort rpcID = rpcTarget.SpecialRpcID != SpecialRPC.NeverUseThis ? (ushort)rpcTarget.SpecialRpcID
								: (ushort)((uint)SpecialRPC.FirstGameServerToClientRPC + NameHash(rpcName) % 4096);
							rpcTargetInfos.Add(rpcID, new RPCTargetInfoClient(rpcID, rpcName, type.FullName, method.Name));
						}
						foreach (SynchFromAttribute synchFrom in member.GetCustomAttributes(typeof(SynchFromAttribute), false))
						{
							Type valueType = GetClientValueType(member);
							ushort synchID = GetSynchID(synchFrom, member);
							if (valueType != null && !synchTypes.ContainsKey(synchID))
								synchTypes.Add(synchID, new KeyValuePair<string, Type>(type.Name + "." + member.Name, valueType));
						}
					}
				}

				// An id no client member binds is read as the server writes it.
				foreach (SynchInfoServer info in RemotesServer.GetAllSynchInfos())
				{
					if (!synchTypes.ContainsKey(info.SynchID))
						synchTypes.Add(info.SynchID, new KeyValuePair<string, Type>(info.ProfilerName, ToClientType(info.ServerType)));
				}

				foreach (var kv in synchTypes)
				{
					var synchInfo = SynchInfoClient.CreateSynchInfoClient(kv.Key, kv.Value.Key, kv.Value.Value);
					if (synchInfo != null)
						synchInfos.Add(kv.Key, synchInfo);
				}
			}
		}

		/// <summary>
		/// The value type a [SynchFrom] member takes: a field's or property's type, a callback's
		/// value parameter, or a list of the element for (element, CollectionChanged) callbacks.
		/// Null for callbacks without parameters. Components are received as GameObjects.
		/// </summary>
		private static Type GetClientValueType(MemberInfo member)
		{
			Type type;
			var method = member as MethodInfo;
			if (method == null)
				type = member.GetMemberType();
			else
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (parameters.Length == 0)
					return null;
				type = parameters[0].ParameterType;
				if (parameters.Length == 2 && parameters[1].ParameterType == typeof(CollectionChanged))
					type = typeof(List<>).MakeGenericType(type);
			}
			Type element = ElementType(type);
			if (element != type && typeof(Component).IsAssignableFrom(element))
				return typeof(List<>).MakeGenericType(typeof(Component));
			return typeof(Component).IsAssignableFrom(type) ? typeof(Component) : type;
		}

		/// <summary>
		/// Element of an array or one-argument generic collection, else the type itself.
		/// </summary>
		private static Type ElementType(Type type)
		{
			if (type.IsArray)
				return type.GetElementType();
			if (type.IsGenericType && type.GetGenericArguments().Length == 1 && typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
				return type.GetGenericArguments()[0];
			return type;
		}

		/// <summary>
		/// Entities and components arrive as GameObjects; other server types as themselves.
		/// </summary>
		private static Type ToClientType(Type serverType)
		{
			Type element = ElementType(serverType);
			if (!typeof(Entity).IsAssignableFrom(element) && !typeof(IComponent).IsAssignableFrom(element))
				return serverType;
			return element == serverType ? typeof(GameObject) : typeof(List<GameObject>);
		}

		/// <summary>
		/// Null when rpcID is unknown.
		/// </summary>
		public static Internal.Shared.RPCTargetInfo GetRpcTargetInfo(ushort rpcID)
		{
			Internal.Shared.RPCTargetInfo info;
			rpcTargetInfos.TryGetValue(rpcID, out info);
			return info;
		}

		/// <summary>
		/// The prototype for synchID, which callers clone; null when the id is unknown.
		/// </summary>
		public static SynchInfoClient GetSynchInfoClient(ushort synchID)
		{
			SynchInfoClient info;
			synchInfos.TryGetValue(synchID, out info);
			return info;
		}

		public static string GetSynchInfoClientName(ushort synchID)
		{
			SynchInfoClient info = GetSynchInfoClient(synchID);
			return info != null ? info.Name : synchID.ToString();
		}

		/// <summary>
		/// The [SynchFrom] members of the type and its base classes, sorted; empty for none.
		/// </summary>
		public static IEnumerable<SynchFromInfo> GetSynchFromListForComponent(Type type)
		{
			List<SynchFromInfo> list;
			if (!synchFromMap.TryGetValue(type, out list))
			{
				list = new List<SynchFromInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (MemberInfo member in t.GetMembers(DeclaredMembers))
					{
						foreach (SynchFromAttribute synchFrom in member.GetCustomAttributes(typeof(SynchFromAttribute), false))
							list.Add(new SynchFromInfo(GetSynchID(synchFrom, member), member, type, synchFrom.Mandatory));
					}
				}
				list.Sort();
				synchFromMap.Add(type, list);
			}
			return list;
		}

		/// <summary>
		/// The attribute's id; without one, the id the server registers for the member of that name (case aside; a
		/// callback OnXChanged takes X) of the server component the declaring class mirrors (its name
		/// without "Client"). A name no server member has as such is matched to the first whose name ends with it or
		/// that it ends with (Buffs: appliedBuffs, trainingTemplate: Template); none gives 0.
		/// </summary>
		private static ushort GetSynchID(SynchFromAttribute synchFrom, MemberInfo member)
		{
			if (synchFrom.SynchID != 0)
				return synchFrom.SynchID;
			string name = member is MethodInfo && member.Name.StartsWith("On") && member.Name.EndsWith("Changed") ? member.Name.Substring(2, member.Name.Length - 9) : member.Name;
			string server = member.DeclaringType.Name.EndsWith("Client") ? member.DeclaringType.Name.Substring(0, member.DeclaringType.Name.Length - 6) : member.DeclaringType.Name;
			var infos = RemotesServer.GetAllSynchInfos().Where(i => i.DervType.Name == server).ToList();
			SynchInfoServer info = infos.FirstOrDefault(i => string.Equals(i.ImplMemberInfo.Name, name, StringComparison.OrdinalIgnoreCase))
				?? infos.FirstOrDefault(i => i.ImplMemberInfo.Name.EndsWith(name, StringComparison.OrdinalIgnoreCase) || name.EndsWith(i.ImplMemberInfo.Name, StringComparison.OrdinalIgnoreCase));
			return info != null ? info.SynchID : (ushort)0;
		}

		public static bool HasSynchFrom(Type type)
		{
			return ((List<SynchFromInfo>)GetSynchFromListForComponent(type)).Count > 0;
		}
	}
}
