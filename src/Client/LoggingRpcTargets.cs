/*
 * Receives log messages sent over RPC and writes them to the Unity console. When an entity id
 * resolves to a client game object, that object is attached as the console context. The text is
 * formatted through the active LoggingUnity instance.
 */
namespace Seltalia.Client
{
	using Seltalia.Shared;

	[RPCClientClass]
	internal static class LoggingRpcTargets
	{
		[RPCTarget(SpecialRPC.LoggingRPC)]
		private static void Log(LogLevelEn logLevel, int entityId, string contextString, string Message)
		{
			UnityEngine.Object uContext = null;
			if (NOMClient.Instance != null)
			{
				var clientGameObject = NOMClient.Instance.GetClientGameObject(entityId);
				if (clientGameObject)
				{
					uContext = clientGameObject;
				}
			}

			// Format is defined on LoggingUnity, so with any other log implementation the call
			// returns without writing anything.
			var unityLog = LogSystem.Instance as LoggingUnity;
			LoggingBase<UnityEngine.Object>.Assert(unityLog != null, "LoggingRpcTargets is assuming that the log is a unity log.");
			if (unityLog == null)
			{
				return;
			}

			if (logLevel == LogLevelEn.Info)
			{
				UnityEngine.Debug.Log(unityLog.Format(contextString, Message, null), uContext);
			}

			if (logLevel == LogLevelEn.Warn)
			{
				UnityEngine.Debug.LogWarning(unityLog.Format(contextString, Message, null), uContext);
			}

			if (logLevel == LogLevelEn.Error)
			{
				UnityEngine.Debug.LogError(unityLog.Format(contextString, Message, null), uContext);
			}
		}
	}
}
