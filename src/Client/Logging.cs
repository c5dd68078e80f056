/*
 * Logging front end whose static constructor, run on editor load, points the async forwarder at
 * the shared log system.
 */
using UnityEditor;

using Seltalia.Shared;

using Object = UnityEngine.Object;

namespace Seltalia.Client {
  [InitializeOnLoadAttribute]
  public class Logging : LoggingBase<Object> {

    static Logging() {
      AsyncLoggingForwarder.Logging = LogSystem.Instance;
    }
  }
}
