/*
 * Turns Type objects into portable names and back, for both a binary stream and the text Block
 * form. The binary path writes an assembly name, a type name and, for generic types, the type
 * arguments as nested type records. It resolves them on read through Assembly.Load, and two static
 * dictionaries cache the name data per type and the resolved type per name pair. The Block path
 * first tries the keyword and name tables of TypeUtilsInitializer, writes arrays as an element
 * name plus brackets, and otherwise uses the assembly-qualified name. Each cache is replaced by a
 * new filled copy rather than changed in place.
 */
using Seltalia.Evil.Serializers;

namespace Seltalia.Evil.Serializers
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Reflection;
  using System.Text.RegularExpressions;
  using System.Threading;
  using Seltalia.Shared;

  /// <summary>
  /// Used to serialize types.
  /// </summary>
  public class TypeSerializer : SimpleSerializerBase<Type>
  {
    /// <summary>
    /// Assembly name, type name and generic arguments per type, used when writing. It grows by
    /// copying into a new dictionary and swapping the reference.
    /// </summary>
    private static Dictionary<Type, TypeData> typeDataCache = new Dictionary<Type, TypeData>();
    /// <summary>
    /// Resolved types keyed by assembly and type name, used when reading; keys are compared through
    /// TypeDescriptionComparer.
    /// </summary>
    private static Dictionary<TypeDescription, Type> typeDescriptionCache = new Dictionary<TypeDescription, Type>(new TypeDescriptionComparer());
    /// <summary>
    /// Reverse of TypeUtilsInitializer.builtIn, from keyword to type, built on the first
    /// DeserializeBlock call.
    /// </summary>
    private static Dictionary<string, Type> builtInReverse = null;

    /// <summary>
    /// Returns the matching serializer type for a type if possible (null otherwise).
    /// Used by the <see cref="TypeAwareFactory{T,TBase}"/>.
    /// </summary>
    /// <param name="toSerialize">The type the serializer should be created for.</param>
    /// <returns>The type of the serializer.</returns>
    public static Type GetSerializerType(Type toSerialize)
    {
      if (toSerialize == typeof (Type))
      {
        return typeof (TypeSerializer);
      }

      return null;
    }

    #region ISerializer Members

    public override void SerializeComplete(Type obj, BinaryWriter outStream, SerializationContext context)
    {
      // null check, reference management
      if (SerializeRef(obj, outStream, context))
      {
        return;
      }

      // write AssemblyName and TypeName
      string assemblyName, typeName;
      Type[] genericArguments;
      GetTypeData(obj, out assemblyName, out typeName, out genericArguments);

      Factory<string>.Instance.SerializeComplete(assemblyName, outStream, context);
      Factory<string>.Instance.SerializeComplete(typeName, outStream, context);

      // genericArguments is set only for generic types. For List<int>, the name of the List`1
      // definition is written, then the count 1 as a byte, then Int32 as its own nested type
      // record; other types write a count of 0.
      if (genericArguments != null)
      {
        Factory<byte>.Instance.SerializeComplete((byte) genericArguments.Length, outStream, context);
        foreach (Type arg in genericArguments)
        {
          Factory<Type>.Instance.SerializeComplete(arg, outStream, context);
        }
      }
      else
      {
        Factory<byte>.Instance.SerializeComplete(0, outStream, context);
      }
    }

    public override void Deserialize(ref Type inoutValue, BinaryReader inStream, SerializationContext context)
    {
      // null check, reference management
      if (DeserializeRef(ref inoutValue, inStream, context))
      {
        return;
      }

      // read type.
      string assemblyName, typeName;
      Type[] genericArguments = null;

      // read AssemblyName and TypeName
      assemblyName = Factory<string>.Instance.Deserialize(inStream, context);
      typeName = Factory<string>.Instance.Deserialize(inStream, context);

      // read generic params if exist
      byte genericArgCount = Factory<byte>.Instance.Deserialize(inStream, context);
      // With a zero count the array stays null, so ReconstructType returns the looked-up type as
      // it is.
      if (genericArgCount > 0)
      {
        genericArguments = new Type[genericArgCount];
      }
      for (int i = 0; i < genericArgCount; i++)
      {
        genericArguments[i] = Factory<Type>.Instance.Deserialize(inStream, context);
      }

      // reconstruct type from names
      inoutValue = ReconstructType(assemblyName, typeName, genericArguments);
    }

    private Type ReconstructType(string assemblyName, string typeName, Type[] genericArguments)
    {
      Type t;
      TypeDescription desc = new TypeDescription(assemblyName, typeName);

      // try to get from cache
      if (!typeDescriptionCache.TryGetValue(desc, out t))
      {
        // if not in cache use .NET Reflection to find the type and add it to the cache.
        var newTypeDescriptionCache = new Dictionary<TypeDescription, Type>(typeDescriptionCache, new TypeDescriptionComparer());

        // On a cache miss, the lookup result is stored in the copied dictionary after the
        // assertion.
        t = CreateType(assemblyName, typeName);

        DebugUtils.Assert(t != null, "Couldn't find type \"{0}\" in assembly \"{1}\". Did you rename or delete the class since creating the save game?", typeName,
                          assemblyName);

        newTypeDescriptionCache[desc] = t;
        // The barrier keeps the writes into the new dictionary ahead of the reference swap, so a
        // reader on another thread sees either the old cache or the fully filled new one.
        Thread.MemoryBarrier();
        typeDescriptionCache = newTypeDescriptionCache;
      }

      // reconstruct generic types if any were serialized
      if (genericArguments != null && genericArguments.Length > 0)
      {
        // Stored names are those of the generic definition, so the constructed type is rebuilt
        // here from the deserialized arguments.
        t = t.MakeGenericType(genericArguments);
      }

      return t;
    }

    private static void GetTypeData(Type type, out string assemblyName, out string typeName, out Type[] genericArguments)
    {
      TypeData data;

      // Same copy-and-swap as the description cache: the first write of a type builds its data
      // once, and later writes reuse it.
      if (!typeDataCache.TryGetValue(type, out data))
      {
        var newTypeDataCache = new Dictionary<Type, TypeData>(typeDataCache);

        data = CreateTypeData(type);
        newTypeDataCache[type] = data;

        Thread.MemoryBarrier();
        typeDataCache = newTypeDataCache;
      }

      assemblyName = data.AssemblyName;
      typeName = data.TypeName;
      genericArguments = data.GenericArguments;
    }

    private static TypeData CreateTypeData(Type type)
    {
      TypeData data = new TypeData();

      // assembly name
      if (type.Assembly.GlobalAssemblyCache)
      {
        // GAC assemblies are written with their full display name, including version, culture and
        // public key token.
        data.AssemblyName = type.Assembly.FullName;
      }
      else
      {
        // only use the naked name for dynamic assemblies
        data.AssemblyName = type.Assembly.GetName().Name;
      }

      // For Dictionary<string,int> the name is that of Dictionary`2, and both arguments are kept
      // so SerializeComplete writes them separately. A generic type definition also takes this
      // branch and keeps its type parameters as arguments.
      if (type.IsGenericType)
      {
        Type gen = type.GetGenericTypeDefinition();
        data.TypeName = gen.FullName;
        data.GenericArguments = type.GetGenericArguments();
      }
      else
      {
        data.TypeName = type.FullName;
        data.GenericArguments = null;
      }

      return data;
    }

    /// <summary>
    /// Fills the write cache for many types with a single copy-and-swap, so later writes of these
    /// types skip CreateTypeData.
    /// </summary>
    public static void PreRegisterTypeData(IEnumerable<Type> types)
    {
      var newTypeDataCache = new Dictionary<Type, TypeData>(typeDataCache);

      foreach (Type type in types)
      {
        newTypeDataCache[type] = CreateTypeData(type);
      }


      Thread.MemoryBarrier();
      typeDataCache = newTypeDataCache;
    }

    /// <summary>
    /// Resolves the given name pairs ahead of time with a single copy-and-swap, so their
    /// Assembly.Load calls happen here instead of on first read.
    /// </summary>
    public static void PreRegisterTypeDescription(IEnumerable<TypeDescription> typeDescriptions)
    {
      var newTypeDescriptionCache = new Dictionary<TypeDescription, Type>(typeDescriptionCache, new TypeDescriptionComparer());

      foreach (var desc in typeDescriptions)
      {
        newTypeDescriptionCache[desc] = CreateType(desc.AssemblyName, desc.TypeName);
      }

      Thread.MemoryBarrier();
      typeDescriptionCache = newTypeDescriptionCache;
    }


    public static Type CreateType(String assemblyName, String typeName)
    {
      // Assembly.GetType returns null when the assembly has no type of that name, which
      // ReconstructType checks with its assertion.
      return Assembly.Load(assemblyName).GetType(typeName);
    }

    private class TypeDescriptionComparer : IEqualityComparer<TypeDescription>
    {
      public bool Equals(TypeDescription x, TypeDescription y)
      {
        return x.Equals(y);
      }

      public int GetHashCode(TypeDescription obj)
      {
        return obj.GetHashCode();
      }
    }

    private class TypeData
    {
      public String AssemblyName;
      public String TypeName;
      public Type[] GenericArguments;
    }

    /// <summary>
    /// Equality needs both names to match, but the hash uses TypeName alone. Two descriptions with
    /// the same type name in different assemblies share a hash yet remain distinct keys.
    /// </summary>
    public struct TypeDescription : IEquatable<TypeDescription>
    {
      public String AssemblyName;
      public String TypeName;

      public TypeDescription(String assemblyName, String typeName)
      {
        AssemblyName = assemblyName;
        TypeName = typeName;
      }

      public override int GetHashCode()
      {
        return TypeName.GetHashCode();
      }

      public override bool Equals(object obj)
      {
        if (!(obj is TypeDescription))
          return false;
        return Equals((TypeDescription) obj);
      }

      public bool Equals(TypeDescription other)
      {
        return string.Equals(other.TypeName, TypeName) && string.Equals(other.AssemblyName, AssemblyName);
      }
    }

    #endregion

    public override Block SerializeBlock(Type obj)
    {
      string res;

      // If it is a builtin type then simply emit the keyword
      if (Seltalia.Shared.TypeUtilsInitializer.builtIn.TryGetValue(obj, out res)) return (Block) res;
      // In case of an array the serializer should return a TypeName together with a Rank
      if (obj.IsArray)
      {
        // The element type goes through the Factory, so nested and jagged element types take this
        // same path.
        Block arrayMember = Factory<Type>.Instance.SerializeBlock(obj.GetElementType(), null, false, null);
        // A complex element block gets the rank as an added ArrayRank entry. A simple one gets
        // bracket notation with rank minus one commas, so element "X" with rank 3 gives "X[,,]".
        if (!arrayMember.IsSimple) return arrayMember.Add("ArrayRank", (Block) obj.GetArrayRank().ToString());
        return (Block) (arrayMember.Value + "[" + new String(',', obj.GetArrayRank() - 1) + "]");
      }

      // The name table is built lazily, on first use.
      if (Seltalia.Shared.TypeUtilsInitializer.type2Name == null) Seltalia.Shared.TypeUtilsInitializer.InitTypeCache();
      if (Seltalia.Shared.TypeUtilsInitializer.type2Name.TryGetValue(obj, out res)) return (Block) res;

      // Otherwise return the full qualified name
      return (Block) obj.AssemblyQualifiedName;
    }

    /// <summary>
    /// Writes the same forms as SerializeBlock straight to the stream. The array case builds a
    /// Block and writes it only when a writer is given.
    /// </summary>
    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, Type obj, int indentation)
    {
      string res;
      if (Seltalia.Shared.TypeUtilsInitializer.builtIn.TryGetValue(obj, out res))
      {
        Block.WriteSimple(sw, name, refId, res, indentation);
        return;
      }

      if (obj.IsArray)
      {
        Block arrayType = SerializeBlock(obj);
        if (sw != null) arrayType.WriteThisBlock(sw, name, refId, indentation);
        return;
      }

      if (Seltalia.Shared.TypeUtilsInitializer.type2Name == null) Seltalia.Shared.TypeUtilsInitializer.InitTypeCache();
      if (Seltalia.Shared.TypeUtilsInitializer.type2Name.TryGetValue(obj, out res))
      {
        Block.WriteSimple(sw, name, refId, res, indentation);
        return;
      }

      res = obj.AssemblyQualifiedName;
      Block.WriteSimple(sw, name, refId, res, indentation);
    }

    /// <summary>
    /// Deserializes the block data and returns the arisen object of type T.
    /// </summary>
    /// <param name="block">The deserialized block.</param>
    public override Type DeserializeBlock(Block block)
    {
      // Built on first use by inverting builtIn; Dictionary.Add throws if two types share the same
      // keyword.
      if (builtInReverse == null)
      {
        Dictionary<string, Type> a = new Dictionary<string, Type>();
        foreach (KeyValuePair<Type, string> kvp in Seltalia.Shared.TypeUtilsInitializer.builtIn)
        {
          a.Add(kvp.Value, kvp.Key);
        }
        // Publishes the filled dictionary only after its writes, as the caches above do.
        Thread.MemoryBarrier();
        builtInReverse = a;
      }

      Type res;
      if (block.Value != null && builtInReverse.TryGetValue(block.Value, out res)) return res;

      if (block.Value != null)
      {
        // The greedy first group takes everything before the last bracket pair. "X[][,]" gives
        // element "X[]" with rank 2, and that element is then resolved recursively as a
        // one-dimensional array of X.
        Regex isArray = new Regex(@"^(.*)\[(,*)\]$");
        Match match = isArray.Match(block.Value.ToString());
        if (match.Success)
        {
          // Rank is the comma count plus one: "[,]" gives 2.
          int rank = match.Groups[2].Value.Length + 1;
          if (rank > 32) // 64 kind of slowed things down a bit
          {
            DebugUtils.Fail("ranks > 32 are not supported by IL");
            return null;
          }
          Type arrayContent = Factory<Type>.Instance.DeserializeBlock((Block) match.Groups[1].Value, null, null);
          if (arrayContent == null)
          {
            DebugUtils.Fail("Unknown array type {0}", match.Groups[1].Value);
            return null;
          }
          // Rank 1 uses MakeArrayType() for the usual zero-based vector; MakeArrayType(1) would
          // give a separate multidimensional type of rank 1.
          if (rank == 1) return arrayContent.MakeArrayType();
          return arrayContent.MakeArrayType(rank);
        }

        if (Seltalia.Shared.TypeUtilsInitializer.name2Type == null) Seltalia.Shared.TypeUtilsInitializer.InitTypeCache();
        List<Type> types;
        // One name can map to several types; the first in the list is taken.
        if (Seltalia.Shared.TypeUtilsInitializer.name2Type.TryGetValue(block.Value, out types) && types.Count > 0) return types[0]; // select any type

        // Type.GetType parses assembly-qualified names, the form SerializeBlock writes for types
        // found in no table, and returns null when nothing matches.
        return Type.GetType(block.Value);
      }

      // Reached only when the block holds no value.
      DebugUtils.Fail("Unknown type {0}", block.Value);
      return null;
    }
  }
}
