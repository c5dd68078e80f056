using System;

/// <summary>
/// The logging calls as extension methods, with the object they are called on as context
/// (this.Assert(...), parent.ScriptWarn(...), ex.Error()).
/// </summary>
public static class LoggingExtensions
{
    /// <summary>
    /// Extension methods on object apply to every receiver, strings and exceptions included. An
    /// instance method with the same name on a type is chosen over these.
    /// </summary>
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
        // The defaults match LoggingBase: errors get a stack trace, warnings and info do not.
        LoggingBase<object>.Error(true, LogModuleEn.Default, self, message, args);
    }

    public static void Error(this Exception exception)
    {
        // The exception is logged with a null context, not as the context of a message.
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
