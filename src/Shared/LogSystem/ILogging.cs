using System;

/// <summary>
/// A log backend (LogSystem.Instance per thread): LoggingUnity on client threads, a LogBuffer
/// writing files on the server thread, NullLogging to discard.
/// </summary>
public interface ILogging
{
    void LogDebug(bool doStackTrace, LogModuleEn module, object context, string message, object[] args);
    void LogInfo(bool doStackTrace, LogModuleEn module, object context, string message, object[] args);
    void LogWarning(bool doStackTrace, LogModuleEn module, object context, string message, object[] args);
    void LogError(bool doStackTrace, LogModuleEn module, object context, string message, object[] args);
    void LogException(bool doStackTrace, LogModuleEn module, object context, Exception exception);
    void Assert(bool doStackTrace, LogModuleEn module, object context, bool condition, string message, object[] args);
}

/// <summary>
/// The part of the game a log entry comes from; written into every log line.
/// </summary>
public enum LogModuleEn
{
    Default,
    Engine,
    InstanceClient,
    Network,
    Script,
    World,
    Rpc,
    Entity,
    Brain,
    Sound
}
