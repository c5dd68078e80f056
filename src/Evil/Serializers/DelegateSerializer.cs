/*
 * Maps any concrete delegate type to DelegateSerializer over that same type, and returns null for
 * abstract types and for non-delegate types.
 */
using System.Diagnostics.CodeAnalysis;
using Seltalia.Shared;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Seltalia.Evil.Serializers
{
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  public static class DelegateSerializer
  {
    public static System.Type GetSerializerType(System.Type toSerialize)
    {
      if (typeof(System.Delegate).IsAssignableFrom(toSerialize) && !toSerialize.IsAbstract)
      {
        return typeof(DelegateSerializer<>).MakeGenericType(toSerialize);
      }
      
      return null;
    }
  }
}
