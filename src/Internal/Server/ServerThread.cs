/*
 * Runs the network server either on its own background thread or from the caller's loop.
 * SetSync(false) starts the thread, which sets up the server log and validator and then calls
 * NetworkServer.Instance.Update, sleeping 1 ms between passes. SetSync(true) clears the loop flag
 * and joins the thread. While no thread exists, Update() drives the server from the caller
 * instead.
 */
using System.Threading;
using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Internal.Server
{
  [RPCServerClass]
  public class ServerThread
  {
    private static volatile Thread thread;
    /// <summary>
    /// Loop condition for ThreadRun. SetSync(true) clears it, and so does the thread itself once
    /// the server is shut down and no longer saving.
    /// </summary>
    private static volatile bool doUpdate;

    public static bool IsRunning()
    {
      return thread != null && thread.IsAlive;
    }

    public static bool IsSync()
    {
      return thread == null;
    }

    public static void SetSync(bool sync)
    {
      if (!sync && thread == null)
      {
        doUpdate = true;
        thread = new Thread(ThreadRun);
        thread.Start();
      }
      else if (sync && thread != null)
      {
        doUpdate = false;
        if (thread != null)
        {
          // Waits at most 5000 ms, and the reference is dropped even if the thread has not
          // finished by then.
          thread.Join(5000);
          thread = null;
        }
      }
    }

    public static void Update()
    {
      if (thread == null && NetworkServer.Instance != null)
        NetworkServer.Instance.Update();
    }

    private static void ThreadRun()
    {
      global::Utils.SetServerThread();
      LogSystem.Instance = new LogServer();
      ValidateObjectExtension.ServerValidater = ValidateObjectServer.IsValid;
      ValidateObjectExtension.IsInitialized = true;
      while (doUpdate)
      {
        if (NetworkServer.Instance != null)
        {
          NetworkServer.Instance.Update();
          if (NetworkServer.Instance.IsShutdown && !NetworkServer.Instance.IsSaving)
            doUpdate = false;
        }
        Thread.Sleep(1);
      }
      ((LogServer)LogSystem.Instance).Dispose();
      // Clearing the field after a self-ended run makes IsSync report true, so Update() takes over
      // again.
      thread = null;
    }
  }
}
