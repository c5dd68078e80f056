/*
 * Describes one RPC endpoint. The constructor resolves the class by name and the method by
 * reflection, then caches each parameter's type and its kind (normal, int-wrapped or sending
 * player) through the subclass's GetSpecialParamType. Deserialize rebuilds an argument array from
 * a stream in parameter order, and subclasses run the call through Handle.
 */
using System;
using Seltalia.Shared;
using System.Reflection;
using System.IO;

namespace Seltalia.Internal.Shared
{
	public abstract class RPCTargetInfo
	{
		public readonly ushort RPC_ID;
		public readonly string Name;
		public readonly Type ClassType;
		public readonly MethodInfo MethodInfo;
		public readonly SpecialParamType[] SpecialParams;

		/// <summary>
		/// ParameterTypes and SpecialParams always have the same length; both stay null when the
		/// class or method is missing or the method has no parameters.
		/// </summary>
		public readonly Type[] ParameterTypes; //inexpensive getting this from MethodInfo, but is needed a lot

		public enum SpecialParamType
		{
			Normal,
			IntWrapped,
            Player
        }
		
		/// <summary>
		/// The base constructor calls this, so it runs before the subclass constructor body and
		/// must not depend on subclass fields.
		/// </summary>
		protected abstract SpecialParamType GetSpecialParamType (Type type);

        public abstract void Handle(int entityID, object[] Parameters);

		protected RPCTargetInfo(ushort rpcID, string rpcName, string className, string methodName)
		{
			RPC_ID = rpcID;
			Name = rpcName;

			ClassType = TypeUtils.Get(className);
			DebugUtils.Assert(ClassType != null, "Could not find Type: {0}", className);

			if (ClassType != null)
			{
				try
				{
					// Type.GetMethod throws AmbiguousMatchException when several overloads share
					// the name; the error is logged and then rethrown.
					MethodInfo = ClassType.GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
				}
				catch
				{
					Log.Error ("Error geting method {0}.{1}", ClassType.Name, methodName);
					throw;
				}

				DebugUtils.Assert(MethodInfo != null, "Could not find Method \"{0}\" in class \"{1}\"", methodName, className);

				if (MethodInfo != null)
				{
					ParameterInfo[] parameters = MethodInfo.GetParameters();
					if (parameters != null && parameters.Length > 0)
					{
						ParameterTypes = new Type[parameters.Length];
						SpecialParams = new SpecialParamType[parameters.Length];
						for (int i = 0; i < parameters.Length; i++)
						{
							ParameterTypes[i] = parameters[i].ParameterType;
							SpecialParams[i] = GetSpecialParamType(ParameterTypes[i]);
						}
					}
				}
			}
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Normal parameters are read with the Factory serializer for their own type. IntWrapped
		/// ones read an int and store it boxed as int. Player parameters consume no bytes and
		/// receive sendingPlayer. Sender and receiver must agree on this order, or later values
		/// read the wrong bytes.
		/// </summary>
		public object[] Deserialize(BinaryReader inStream, Player sendingPlayer)
		{
			ProfilerShared.Start(ProfilerType.ClientHandleRPC, "TargetInfo");
			try
			{
				object[] parameters = null;
				if (ParameterTypes != null)
				{
					parameters = new object[ParameterTypes.Length];

					for (int i = 0; i < ParameterTypes.Length; i++)
					{
						if (SpecialParams[i] == SpecialParamType.Normal)
							parameters[i] = Factory.Instance(ParameterTypes[i]).Deserialize(inStream);
						else if (SpecialParams[i] == SpecialParamType.IntWrapped)
							parameters[i] = Factory<int>.Instance.Deserialize(inStream);
						else if (SpecialParams[i] == SpecialParamType.Player)
							parameters[i] = sendingPlayer;
					}
				}

				return parameters;
			}
			finally
			{
				// Stopping in finally keeps the profiler balanced even when a serializer throws.
				ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "TargetInfo");
			}
		}
	}
}
