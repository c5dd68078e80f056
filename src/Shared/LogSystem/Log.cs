namespace Seltalia
{
    /// <summary>
    /// Short names of the client-side logger (context: Unity objects), used by client stubs and
    /// shared helpers.
    /// </summary>
    public class Log : LoggingBase<UnityEngine.Object>
    {
    }

    /// <summary>
    /// Same logger as Log.
    /// </summary>
    public class MyLogger : LoggingBase<UnityEngine.Object>
    {
    }
}
