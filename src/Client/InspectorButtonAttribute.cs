using System;

namespace Seltalia.Client {
  /// <summary>
  /// Marks a member method as an inspector button.
  /// </summary>
  public class InspectorButtonAttribute : Attribute {
  }
}
