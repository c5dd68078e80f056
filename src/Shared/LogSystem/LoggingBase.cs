using System;

/// <summary>
/// The game's logging front end. Every call goes to LogSystem.Instance, the backend of the calling
/// thread (console and log files). TContext is the usual kind of context the deriving logger passes
/// first (component, Unity object, entity id); it lets the context-first forms stand next to the
/// message-first ones without ambiguity. The Network, Rpc, Entity and Script forms are in
/// LoggingBase.Categories.cs.
/// </summary>
public partial class LoggingBase<TContext>
{
    protected static ILogging Backend
    {
        // Backend is read on every call, so each message goes to the backend of the thread that
        // logs it.
        get { return LogSystem.Instance; }
    }

    // ( ASSERT / FAIL )

    public static void Assert(bool condition)
    {
        // The backend is reached only when the condition is false. Arguments are still evaluated
        // by the caller either way.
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

    /// <summary>
    /// This is the only Assert form that lets the caller choose the module and the stack trace.
    /// </summary>
    public static void Assert(bool doStackTrace, LogModuleEn module, object context, bool condition, string message, params object[] args)
    {
        if (!condition)
            Backend.Assert(doStackTrace, module, context, false, message, args);
    }

    /// <summary>Assert with any kind of context.</summary>
    public static void AssertC(object context, bool condition, string message, params object[] args)
    {
        // It takes object, so it fits contexts whose type is not TContext.
        if (!condition)
            Backend.Assert(true, LogModuleEn.Default, context, false, message, args);
    }

    public static void Fail(string message, params object[] args)
    {
        // Fail is an assert that always fires, with a stack trace.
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
        // The Error forms default to a stack trace, while Warn, Info and Debug default to none.
        Backend.LogError(true, LogModuleEn.Default, null, message, args);
    }

    public static void Error(TContext context, string message, params object[] args)
    {
        Backend.LogError(true, LogModuleEn.Default, context, message, args);
    }

    /// <summary>
    /// The forms taking doStackTrace and module pass every setting through unchanged, and the
    /// extension methods route through them.
    /// </summary>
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
}
