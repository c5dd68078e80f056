using System;
using Seltalia.Shared;

/// <summary>
/// The category forms of the logger. Info and Debug messages of a category are filtered by its
/// Config.LogLevel* setting (0 = errors and warnings, 1 = +info, 2 = +debug); the context is an
/// entity, entity id, component or object.
/// </summary>
public partial class LoggingBase<TContext>
{
    private static void Category(int level, int needed, LogModuleEn module, object context, string message, object[] args)
    {
        // Info needs a level of 1 or more and Debug a level of 2 or more. With LogLevelNetwork at
        // 1, NetworkInfo passes and NetworkDebug is dropped.
        if (level < needed)
            return;
        // needed is only 1 or 2 in this class: 1 logs as info and anything else as debug.
        if (needed == 1)
            Backend.LogInfo(false, module, context, message, args);
        else
            Backend.LogDebug(false, module, context, message, args);
    }

    public static void NetworkError(object context, string message, params object[] args)
    {
        // Errors and warnings bypass the level filter, and only errors ask for a stack trace.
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
        RpcPacket(1, packet);
    }

    public static void RpcDebug(NetworkShared.RpcPacket packet)
    {
        RpcPacket(2, packet);
    }

    private static void RpcPacket(int needed, NetworkShared.RpcPacket packet)
    {
        // The level is checked before the name and parameter strings are built, so filtered
        // packets cost no formatting. Category then checks the same level again.
        if (Config.LogLevelRpc < needed)
            return;
        // Without target info, the numeric RPC id is shown instead of a name.
        string name = packet.RpcTargetInfo != null ? packet.RpcTargetInfo.Name : packet.RPC_ID.ToString();
        string parameters = packet.Parameters != null ? string.Join(", ", packet.Parameters) : string.Empty;
        Category(Config.LogLevelRpc, needed, LogModuleEn.Rpc, packet.EntityID, "Recv {0}({1})", new object[] { name, parameters });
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
