/*
 * Holds the ordered lookup functions that Factory<T> consults to choose a serializer type for a
 * given type. A single static instance is built when the class initializes, and its constructor
 * fills the base and special lists with the built-in lookups. Custom lookups arrive only through
 * the registration methods. Within each list the first non-null answer wins, so a lookup's
 * position decides its precedence.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Seltalia.Evil;
using Seltalia.Evil.Serializers;
using Seltalia.Shared;
using Seltalia.Shared.Serialization;
public class Registry
{
    /// <summary>
    /// The order below matters: earlier entries are asked first, so a type matched by two lookups
    /// gets the serializer of the earlier one.
    /// </summary>
    internal Registry()
    {
        #region Base Serializers
        // First in the base list, so it takes precedence over every built-in type-specific
        // serializer for any type it answers for.
        this.BaseSerializers.Add(ForwardToSerializer.GetSerializerType);
        this.BaseSerializers.Add(EnumSerializer.GetSerializerType);
        this.BaseSerializers.Add(IntSerializer.GetSerializerType);
        this.BaseSerializers.Add(UIntSerializer.GetSerializerType);
        this.BaseSerializers.Add(FloatSerializer.GetSerializerType);
        this.BaseSerializers.Add(DoubleSerializer.GetSerializerType);
        this.BaseSerializers.Add(LongSerializer.GetSerializerType);
        this.BaseSerializers.Add(ULongSerializer.GetSerializerType);
        this.BaseSerializers.Add(ShortSerializer.GetSerializerType);
        this.BaseSerializers.Add(UShortSerializer.GetSerializerType);
        this.BaseSerializers.Add(ByteSerializer.GetSerializerType);
        this.BaseSerializers.Add(SByteSerializer.GetSerializerType);
        this.BaseSerializers.Add(CharSerializer.GetSerializerType);
        this.BaseSerializers.Add(StringSerializer.GetSerializerType);
        this.BaseSerializers.Add(BoolSerializer.GetSerializerType);
        this.BaseSerializers.Add(PairSerializer.GetSerializerType);
        this.BaseSerializers.Add(PosSerializer.GetSerializerType);
        this.BaseSerializers.Add(NullableSerializer.GetSerializerType);
        this.BaseSerializers.Add(CloningByStringSerializer.GetSerializerType);
        this.BaseSerializers.Add(DictionarySerializer.GetSerializerType);
        this.BaseSerializers.Add(ListSerializer.GetSerializerType);
        this.BaseSerializers.Add(HashSetSerializer.GetSerializerType);
        this.BaseSerializers.Add(QueueSerializer.GetSerializerType);
        this.BaseSerializers.Add(StackSerializer.GetSerializerType);
        this.BaseSerializers.Add(LinkedListSerializer.GetSerializerType);
        this.BaseSerializers.Add(ArraySerializer.GetSerializerType);
        this.BaseSerializers.Add(Array2DSerializer.GetSerializerType);
        this.BaseSerializers.Add(TypeSerializer.GetSerializerType);
        this.BaseSerializers.Add(DelegateSerializer.GetSerializerType);
        this.BaseSerializers.Add(MethodInfoSerializer.GetSerializerType);
        this.BaseSerializers.Add(MemberInfoSerializer.GetSerializerType);
        #endregion
        #region Special Serializers
		// These fallbacks are tried only after the custom and base lists give no answer;
		// ObjectSerializer sits before VoidSerializer, so Void answers only for types the three
		// entries before it return null for.
		this.SpecialSerializers.Add(SimpleSerializerSerializer.GetSerializerType);
		this.SpecialSerializers.Add(GenericStructSerializer.GetSerializerType);
		this.SpecialSerializers.Add(ObjectSerializer.GetSerializerType);
		this.SpecialSerializers.Add(VoidSerializer.GetSerializerType);
        #endregion
    }

    #region Internals

    #region Static Initialization

    internal static Registry instance = new Registry();

    #endregion

    internal List<GetSerializerType> BaseSerializers = new List<GetSerializerType>();//This is the set of built in serializers. They will serialize BCL types, native types and such.
    /// <summary>
    /// Searched before the base list, so a registered lookup can override the built-in handling of
    /// a type.
    /// </summary>
    internal List<GetSerializerType> CustomSerializers = new List<GetSerializerType>();//This is the set of Serializers to serialize custom Structs/Classes
    internal List<GetSerializerType> SpecialSerializers = new List<GetSerializerType>();//This is the set of Serializers that it will default to if none of the others will work.                            
    #endregion

    #region External IFace

    /// <summary>
    /// A delegate equal to one already present (same method and target) is ignored. Registration
    /// has to happen before Factory&lt;T&gt; first builds a type's serializer, because that result
    /// is cached and not rebuilt.
    /// </summary>
    public static void RegisterSerializer(GetSerializerType serializerCreator)
    {
        if (!instance.CustomSerializers.Contains(serializerCreator))
            instance.CustomSerializers.Add(serializerCreator);
    }
	/// <summary>
	/// Appended after the built-in base lookups, so it is consulted only for types that no custom
	/// lookup and no earlier base lookup already handle.
	/// </summary>
	public static void RegisterBaseSerializer(GetSerializerType serializerCreator)
    {
        if (!instance.BaseSerializers.Contains(serializerCreator))
            instance.BaseSerializers.Add(serializerCreator);
    }
    #endregion
}
