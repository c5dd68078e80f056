/*
 * Serializes values whose type is known only as a Type object, routing every call through a typed
 * proxy built by reflection on first use. One constructor takes a declared type and picks a
 * value-type or reference-type proxy. The other takes an exact class and uses either a
 * GenericClassSerializer wrapper or the serializer the Factory holds, depending on alwaysExact and
 * on whether that serializer is ObjectSerializer. Each public operation calls InitSerializer
 * first, so setup runs lazily and once. The proxies cast object to T and pass ref arguments
 * through a typed local.
 */
namespace Seltalia.Evil
{
  using System;
  using System.IO;

  /// <summary>
  /// <para>Used when the exact type of the serialized data can't be determined statically.</para>
  /// <para>Can serialize both value and reference types.</para>
  /// <para>When the wrapped class is abstract the the creation will be handled by a <see cref="Factory{T}"/>.
  /// Otherwise a EXACT class serialization will happen (no subclass serialization is affected).</para>
  /// </summary>
  public class UnknownSerializer : BaseSerializer<object>
  {
    /// <summary>
    /// Set only after serializerProxy is built and initialized, so a call that sees it true goes
    /// straight to the proxy.
    /// </summary>
    private bool isInitialized;
    private UnknownSerializerProxy serializerProxy;
    /// <summary>
    /// True only when the exact-class path takes over the Factory-chosen proxy; it stays false on
    /// the innerType path.
    /// </summary>
    private bool isCustomSerializer;

    /// <summary>
    /// When set, the exact-class fields are ignored.
    /// </summary>
    private Type innerType;

    private bool alwaysExact;
    private Type exactClassType;

    /// <param name="innerType">If the declared type of a property, field, ... is abstract then this refers
    /// to the abstract type.</param>
    public UnknownSerializer(Type innerType)
    {
      // Leaves exactClassType null, so InitSerializer takes the innerType branch.
      this.innerType = innerType;
    }

    /// <param name="alwaysExact">Always handle the class as exact.</param>
    /// <param name="exactClassType">If the declared type of a property, field, ... is abstract then this refers
    /// to the exact type.</param>
    public UnknownSerializer(bool alwaysExact, Type exactClassType)
    {
      this.alwaysExact = alwaysExact;
      this.exactClassType = exactClassType;
      LoggingBase<int>.Assert(exactClassType != null, "exactClassType must be set");
    }

    public bool IsCustomSerializer
    {
      get { return isCustomSerializer; }
    }

    private void InitSerializer()
    {
      // A fast check outside the lock; the second check inside keeps two threads that both passed
      // it from building the proxy twice.
      if (isInitialized)
      {
        return;
      }

      lock (this)
      {
        if (isInitialized)
        {
          return;
        }

        if (innerType != null)
        {
          Type serializerType;
          if (innerType.IsValueType)
          {
            serializerType = typeof (Serializers.UnknownSerializerValueType<>);
          }
          else
          {
            serializerType = typeof (UnknownSerializerRefType<>);
          }
          // Closes the open proxy type over innerType and calls its parameterless constructor by
          // reflection.
          serializerType = serializerType.MakeGenericType(innerType);
          serializerProxy = (UnknownSerializerProxy) serializerType.GetConstructor(new Type[0]).Invoke(new object[0]);
        }
        else
        {
          if (exactClassType == null)
          {
            // Reached only if the exact-class constructor was given a null type.
            throw new Exception("Either an innerType or an exactType must be set.");
          }

          // A temporary innerType serializer for exactClassType shows which serializer the Factory
          // holds for that type.
          UnknownSerializer exactClassTypeChecker = new UnknownSerializer(exactClassType);
          exactClassTypeChecker.InitSerializer();

          // UnknownSerializerExactClass is constrained to classes, so MakeGenericType throws an
          // ArgumentException here if exactClassType is a value type.
          if (alwaysExact || exactClassTypeChecker.serializerProxy.IsObjectSerializer())
          {
            isCustomSerializer = false;
            Type serializerType = typeof (UnknownSerializerExactClass<>);
            serializerType = serializerType.MakeGenericType(exactClassType);
            serializerProxy = (UnknownSerializerProxy) serializerType.GetConstructor(new Type[0]).Invoke(new object[0]);
          }
          else
          {
            // The checker's proxy, already initialized, is taken over and initialized once more
            // below.
            isCustomSerializer = true;
            serializerProxy = exactClassTypeChecker.serializerProxy;
          }
        }

        serializerProxy.InitSerializer();
        isInitialized = true;
      }
    }

    public override void SerializeComplete(object obj, BinaryWriter outStream, SerializationContext context)
    {
      InitSerializer();
      // Every operation below follows this pattern: make sure the proxy exists, then forward the
      // call unchanged.
      serializerProxy.SerializeComplete(obj, outStream, context);
    }

    public override void Deserialize(ref object inoutValue, BinaryReader inStream, SerializationContext context)
    {
      InitSerializer();
      serializerProxy.Deserialize(ref inoutValue, inStream, context);
    }

    public override Block SerializeBlock(object obj, object original, bool useOriginal, SerializationContext context)
    {
      InitSerializer();
      return serializerProxy.SerializeBlock(obj, original, useOriginal, context);
    }

    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, object obj, object original, bool useOriginal,
                                                SerializationContext context, int indentation)
    {
      InitSerializer();
      serializerProxy.SerializeBlockToStream(sw, name, refId, obj, original, useOriginal, context, indentation);
    }

    public override void CreateInstanceFromBlock(ref object obj, Block block, SerializationContext context)
    {
      InitSerializer();
      serializerProxy.CreateInstanceFromBlock(ref obj, block, context);
    }

    public override void DeserializeBlock(ref object obj, Block block, SerializationContext context)
    {
      InitSerializer();
      serializerProxy.DeserializeBlock(ref obj, block, context);
    }

    public override void CloneTo(object original, ref object clone, SerializationContext context)
    {
      InitSerializer();
      serializerProxy.CloneTo(original, ref clone, context);
    }
  }

  /// <summary>
  /// Base for the typed proxies: InitSerializer fills in the real serializer, and
  /// IsObjectSerializer tells the exact-class path whether the Factory fell back to
  /// ObjectSerializer.
  /// </summary>
  internal abstract class UnknownSerializerProxy : BaseSerializer<object>
  {
    public abstract void InitSerializer();

    public abstract bool IsObjectSerializer();
  }

  internal class UnknownSerializerExactClass<T> : UnknownSerializerProxy where T : class
  {
    private ISerializer<T> realSerializer;

    public UnknownSerializerExactClass()
    {
    }

    public override void InitSerializer()
    {
      // Uses a new GenericClassSerializer<T> instead of the serializer the Factory holds for T.
      realSerializer = new Shared.GenericClassSerializer<T>();
    }

    public override bool IsObjectSerializer()
    {
      return false;
    }

    public override void SerializeComplete(object obj, BinaryWriter outStream, SerializationContext context)
    {
      realSerializer.SerializeComplete((T) obj, outStream, context);
    }

    public override void Deserialize(ref object inoutValue, BinaryReader inStream, SerializationContext context)
    {
      // A null value passes the cast; a non-null object that is not a T throws
      // InvalidCastException.
      T result = (T) inoutValue;
      realSerializer.Deserialize(ref result, inStream, context);
      inoutValue = result;
    }

    public override Block SerializeBlock(object obj, object original, bool useOriginal, SerializationContext context)
    {
      return realSerializer.SerializeBlock((T) obj, (T) original, useOriginal, context);
    }

    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, object obj, object original, bool useOriginal,
                                                SerializationContext context, int indentation)
    {
      realSerializer.SerializeBlockToStream(sw, name, refId, (T) obj, (T) original, useOriginal, context, indentation);
    }

    public override void CreateInstanceFromBlock(ref object obj, Block block, SerializationContext context)
    {
      T result = (T) obj;
      realSerializer.CreateInstanceFromBlock(ref result, block, context);
      obj = result;
    }

    public override void DeserializeBlock(ref object obj, Block block, SerializationContext context)
    {
      T result = (T) obj;
      realSerializer.DeserializeBlock(ref result, block, context);
      obj = result;
    }

    public override void CloneTo(object original, ref object clone, SerializationContext context)
    {
      T result = (T) clone;
      realSerializer.CloneTo((T) original, ref result, context);
      clone = result;
    }
  }

  internal class UnknownSerializerRefType<T> : UnknownSerializerProxy where T : class
  {
    private ISerializer<T> realSerializer;

    public UnknownSerializerRefType()
    {
    }

    public override void InitSerializer()
    {
      // Takes the Factory's raw serializer for T.
      realSerializer = Factory<T>.RawSerializer;
    }

    public override bool IsObjectSerializer()
    {
      // An exact type comparison, so a subclass of ObjectSerializer<T> counts as a custom
      // serializer.
      return realSerializer.GetType() == typeof (Shared.ObjectSerializer<T>);
    }

    public override void SerializeComplete(object obj, BinaryWriter outStream, SerializationContext context)
    {
      realSerializer.SerializeComplete((T) obj, outStream, context);
    }

    public override void Deserialize(ref object inoutValue, BinaryReader inStream, SerializationContext context)
    {
      T result = (T) inoutValue;
      realSerializer.Deserialize(ref result, inStream, context);
      inoutValue = result;
    }

    public override Block SerializeBlock(object obj, object original, bool useOriginal, SerializationContext context)
    {
      return realSerializer.SerializeBlock((T) obj, (T) original, useOriginal, context);
    }

    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, object obj, object original, bool useOriginal,
                                                SerializationContext context, int indentation)
    {
      realSerializer.SerializeBlockToStream(sw, name, refId, (T) obj, (T) original, useOriginal, context, indentation);
    }

    public override void CreateInstanceFromBlock(ref object obj, Block block, SerializationContext context)
    {
      T result = (T) obj;
      realSerializer.CreateInstanceFromBlock(ref result, block, context);
      obj = result;
    }

    public override void DeserializeBlock(ref object obj, Block block, SerializationContext context)
    {
      T result = (T) obj;
      realSerializer.DeserializeBlock(ref result, block, context);
      obj = result;
    }

    public override void CloneTo(object original, ref object clone, SerializationContext context)
    {
      T result = (T) clone;
      realSerializer.CloneTo((T) original, ref result, context);
      clone = result;
    }
  }
}
