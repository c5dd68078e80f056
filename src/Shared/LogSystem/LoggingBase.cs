using System;
using Seltalia.Shared;

/// <summary>
/// The game's logging front end. Every call goes to LogSystem.Instance, the backend of the calling
/// thread (console and log files). TContext is the usual kind of context the deriving logger passes
/// first (component, Unity object, entity id); it lets the context-first forms stand next to the
/// message-first ones without ambiguity. Network, Rpc, Entity and Script messages are filtered by
/// the Config.LogLevel* settings (0 = errors and warnings, 1 = +info, 2 = +debug).
/// </summary>
public class LoggingBase<TContext>
{
    protected static ILogging Backend
    {
        get { return LogSystem.Instance; }
    }

    // ( ASSERT / FAIL )

    public static void Assert(bool condition)
    {
        if (!condition)
            Backend.Assert(true, LogModuleEn.Default, null, false, string.Empty, null);
    }

    public static void Assert(bool condition, string message, params object[] args)
    {
        if (!condition)
            Backend.Assert(true, LogModuleEn.Default, null, false, message, args);
    }

    public static void Assert(TContext context, bool condition, string message, params object[] args)
    {
        if (!condition)
            Backend.Assert(true, LogModuleEn.Default, context, false, message, args);
    }

    public static void Assert(bool doStackTrace, LogModuleEn module, object context, bool condition, string message, params object[] args)
    {
        if (!condition)
            Backend.Assert(doStackTrace, module, context, false, message, args);
    }

    /// <summary>Assert with any kind of context.</summary>
    public static void AssertC(object context, bool condition, string message, params object[] args)
    {
        if (!condition)
            Backend.Assert(true, LogModuleEn.Default, context, false, message, args);
    }

    public static void Fail(string message, params object[] args)
    {
        Backend.Assert(true, LogModuleEn.Default, null, false, message, args);
    }

    public static void Fail(TContext context, string message, params object[] args)
    {
        Backend.Assert(true, LogModuleEn.Default, context, false, message, args);
    }

    /// <summary>Fail with any kind of context.</summary>
    public static void FailC(object context, string message, params object[] args)
    {
        Backend.Assert(true, LogModuleEn.Default, context, false, message, args);
    }

    // ( ERROR / WARN / INFO / DEBUG )

    public static void Error(string message, params object[] args)
    {
        Backend.LogError(true, LogModuleEn.Default, null, message, args);
    }

    public static void Error(TContext context, string message, params object[] args)
    {
        Backend.LogError(true, LogModuleEn.Default, context, message, args);
    }

    public static void Error(bool doStackTrace, LogModuleEn module, object context, string message, params object[] args)
    {
        Backend.LogError(doStackTrace, module, context, message, args);
    }

    public static void Error(Exception exception)
    {
        Backend.LogException(true, LogModuleEn.Default, null, exception);
    }

    public static void Error(object context, Exception exception)
    {
        Backend.LogException(true, LogModuleEn.Default, context, exception);
    }

    public static void Warn(string message, params object[] args)
    {
        Backend.LogWarning(false, LogModuleEn.Default, null, message, args);
    }

    public static void Warn(TContext context, string message, params object[] args)
    {
        Backend.LogWarning(false, LogModuleEn.Default, context, message, args);
    }

    public static void Warn(bool doStackTrace, LogModuleEn module, object context, string message, params object[] args)
    {
        Backend.LogWarning(doStackTrace, module, context, message, args);
    }

    public static void Info(string message, params object[] args)
    {
        Backend.LogInfo(false, LogModuleEn.Default, null, message, args);
    }

    public static void Info(TContext context, string message, params object[] args)
    {
        Backend.LogInfo(false, LogModuleEn.Default, context, message, args);
    }

    public static void Info(bool doStackTrace, LogModuleEn module, object context, string message, params object[] args)
    {
        Backend.LogInfo(doStackTrace, module, context, message, args);
    }

    public static void Debug(string message, params object[] args)
    {
        Backend.LogDebug(false, LogModuleEn.Default, null, message, args);
    }

    public static void Debug(TContext context, string message, params object[] args)
    {
        Backend.LogDebug(false, LogModuleEn.Default, context, message, args);
    }

    public static void Debug(bool doStackTrace, LogModuleEn module, object context, string message, params object[] args)
    {
        Backend.LogDebug(doStackTrace, module, context, message, args);
    }

    // ( CATEGORIES: the context is an entity, entity id, component or object )

    private static void Category(int level, int needed, LogModuleEn module, object context, string message, object[] args)
    {
        if (level < needed)
            return;
        if (needed == 1)
            Backend.LogInfo(false, module, context, message, args);
        else
            Backend.LogDebug(false, module, context, message, args);
    }

    public static void NetworkError(object context, string message, params object[] args)
    {
        Backend.LogError(true, LogModuleEn.Network, context, message, args);
    }

    public static void NetworkWarn(object context, string message, params object[] args)
    {
        Backend.LogWarning(false, LogModuleEn.Network, context, message, args);
    }

    public static void NetworkInfo(object context, string message, params object[] args)
    {
        Category(Config.LogLevelNetwork, 1, LogModuleEn.Network, context, message, args);
    }

    public static void NetworkDebug(object context, string message, params object[] args)
    {
        Category(Config.LogLevelNetwork, 2, LogModuleEn.Network, context, message, args);
    }

    /// <summary>Client to server RPCs.</summary>
    public static void RpcInfo(object entityId, string message, params object[] args)
    {
        Category(Config.LogLevelRpc, 1, LogModuleEn.Rpc, entityId, message, args);
    }

    /// <summary>A received RPC: its target and parameters, with the entity id as context.</summary>
    public static void RpcInfo(NetworkShared.RpcPacket packet)
    {
        if (Config.LogLevelRpc < 1)
            return;
        string name = packet.RpcTargetInfo != null ? packet.RpcTargetInfo.Name : packet.RPC_ID.ToString();
        string parameters = packet.Parameters != null ? string.Join(", ", packet.Parameters) : string.Empty;
        Backend.LogInfo(false, LogModuleEn.Rpc, packet.EntityID, "Recv {0}({1})", new object[] { name, parameters });
    }

    /// <summary>Server to client RPCs (many, so debug).</summary>
    public static void RpcDebug(object entityId, string message, params object[] args)
    {
        Category(Config.LogLevelRpc, 2, LogModuleEn.Rpc, entityId, message, args);
    }

    public static void EntityInfo(object entity, string message, params object[] args)
    {
        Category(Config.LogLevelEntity, 1, LogModuleEn.Entity, entity, message, args);
    }

    public static void EntityDebug(object entity, string message, params object[] args)
    {
        Category(Config.LogLevelEntity, 2, LogModuleEn.Entity, entity, message, args);
    }

    public static void ScriptWarn(object context, string message, params object[] args)
    {
        Backend.LogWarning(false, LogModuleEn.Script, context, message, args);
    }

    public static void ScriptInfo(object context, string message, params object[] args)
    {
        Category(Config.LogLevelScript, 1, LogModuleEn.Script, context, message, args);
    }

    public static void ScriptDebug(object context, string message, params object[] args)
    {
        Category(Config.LogLevelScript, 2, LogModuleEn.Script, context, message, args);
    }
}

/// <summary>
/// Logger of the scripting variables; their context is the script they belong to.
/// </summary>
public class LoggingBase : LoggingBase<Seltalia.Server.Scripting.ScriptContainer>
{
}

/// <summary>
/// The logging calls as extension methods, with the object they are called on as context
/// (this.Assert(...), parent.ScriptWarn(...), ex.Error()).
/// </summary>
public static class LoggingExtensions
{
    public static void Assert(this object self, bool condition, string message, params object[] args)
    {
        LoggingBase<object>.AssertC(self, condition, message, args);
    }

    public static void Fail(this object self, string message, params object[] args)
    {
        LoggingBase<object>.FailC(self, message, args);
    }

    public static void Error(this object self, string message, params object[] args)
    {
        LoggingBase<object>.Error(true, LogModuleEn.Default, self, message, args);
    }

    public static void Error(this Exception exception)
    {
        LoggingBase<object>.Error(exception);
    }

    public static void Warn(this object self, string message, params object[] args)
    {
        LoggingBase<object>.Warn(false, LogModuleEn.Default, self, message, args);
    }

    public static void Info(this object self, string message, params object[] args)
    {
        LoggingBase<object>.Info(false, LogModuleEn.Default, self, message, args);
    }

    public static void ScriptWarn(this object self, string message, params object[] args)
    {
        LoggingBase<object>.ScriptWarn(self, message, args);
    }

    public static void ScriptInfo(this object self, string message, params object[] args)
    {
        LoggingBase<object>.ScriptInfo(self, message, args);
    }

    public static void ScriptDebug(this object self, string message, params object[] args)
    {
        LoggingBase<object>.ScriptDebug(self, message, args);
    }
}
