namespace Seltalia.Evil
{
  using System;
  using System.Reflection;

  /// <summary>
  /// A serializer which uses the Type.Parse implementation to clone objects.
  /// The type must support deserialization via a static
  /// <c>Parse(string str)</c> method that returns the specified type by interpreting the string using the Invariant Culture.
  /// </summary>
  /// <remarks>When quantity of cloned assets is huge, than using this serializer all clones can share same strings in memory</remarks>
  public static class CloningByStringSerializer
  {
    /// <summary>
    /// Returns the matching serializer type for a type if possible (null otherwise).
    /// Used by the <see cref="TypeAwareFactory{T,TBase}"/>.
    /// </summary>
    /// <param name="toSerialize">The type the serializer should be created for.</param>
    /// <returns>The type of the serializer.</returns>
    public static Type GetSerializerType(Type toSerialize)
    {
      // DeclaredOnly ignores a Parse inherited from a base type, and the argument list must be
      // exactly one string, so overloads taking a culture or a span are not matched.
      MethodInfo parseMethod = toSerialize.GetMethod("Parse",
                                                     BindingFlags.Public | BindingFlags.Static | BindingFlags.Default |
                                                     BindingFlags.DeclaredOnly,
                                                     Type.DefaultBinder,
                                                     new[] {typeof (string)},
                                                     null);
      // The return type must equal the type exactly; a Parse that returns a base type, an
      // interface or another type yields no serializer.
      if (parseMethod != null && parseMethod.ReturnType == toSerialize)
      {
        return typeof (CloningByStringSerializer<>).MakeGenericType(toSerialize);
      }

      return null;
    }
  }

  /// <summary>
  /// A serializer which uses the Type.Parse implementation to clone objects.
  /// </summary>
  /// <remarks>When quantity of cloned assets is huge, than using this serializer all clones can share same strings in memory</remarks>
  public class CloningByStringSerializer<T> : SimpleToStringSerializer<T>
  {
    #region Constructors

    public CloningByStringSerializer()
    {
    }

    #endregion

    #region Public

    public override void CloneTo(T original, ref T clone, SerializationContext context)
    {
      if (original == null)
      {
        clone = default(T);
      }
      else
      {
        // The clone is a round trip through ToString and Parse, so any state that ToString does
        // not write out is lost in the clone.
        clone = parser(original.ToString());
      }
    }

    #endregion
  }
}
