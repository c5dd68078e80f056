/*
 * Hands out a logger per thread: each thread lazily gets its own ILogging, a server logger on
 * server threads and a Unity logger elsewhere. NullLogging discards every call.
 */
using System;
using UnityEngine;
using Seltalia.Server;
using Seltalia.Client;

/// <summary>
/// Every member is empty and GetLogTimeFolder returns null; assigning this to Instance silences
/// logging only for the assigning thread.
/// </summary>
internal class NullLogging : ILogging {
    public void Assert(bool doStackTrace, LogModuleEn module, object context, bool condition, string message, object[] args) {
    }

    public string GetLogTimeFolder() {
        return null;
    }

    public void LogDebug(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
    }

    public void LogError(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
    }

    public void LogException(bool doStackTrace, LogModuleEn module, object context, Exception exception) {
    }

    public void LogInfo(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
    }

    public void LogWarning(bool doStackTrace, LogModuleEn module, object context, string message, object[] args) {
    }
}
	
public class LogSystem {
    /// <summary>
    /// ThreadStatic gives every thread its own field, so the setter affects only the current thread
    /// and the lazy creation below needs no lock.
    /// </summary>
    [ThreadStatic]
    private static ILogging instance;

    public static ILogging Instance {
        get {
            if (instance == null) {
                // The logger type is fixed on a thread's first access; later changes in thread
                // role do not switch it.
                if (Utils.IsServerThread()) {
                    instance = new Seltalia.Server.LogServer();
                } else {
                    instance = new LoggingUnity();
                }
            }
            return instance;
        }
        set { instance = value; }
    }
}
