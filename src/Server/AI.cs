/*
 * Keeps the server main loop and its ServerUpdater in static fields so static code can read time
 * and frame values. _SetMainLoop must run first, or the time getters dereference null.
 */
namespace Seltalia.Server 
{
  public static class AI
  {
    internal static void _SetMainLoop(ServerMainLoop loop)
    {
      ai_main = loop;
      ai_updater = ai_main.Entity.Cmp<ServerUpdater>();
    }

    public static bool IsInitialized { get { return ai_main != null; } }

    public static float Time { get { return ai_main.Time; } }
    public static float DeltaTime { get { return ai_main.DeltaTime; } }
    public static int FrameCount { get { return ai_main.FrameCount; } }
    public static ServerUpdater Updater { get { return ai_updater; } }

    static ServerMainLoop ai_main;
    static ServerUpdater ai_updater;
  }
}
