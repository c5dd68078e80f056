/*
 * Clones objects of any runtime type through a lazily built, per-Type cache of serializer
 * factories. Clone looks up the factory for the object's actual type via Instance, and that
 * factory's CloneTo fills in the new reference.
 */
using System;
using System.Collections.Generic;
using Seltalia.Evil;
using Seltalia.Evil.Serializers;
using g = System.Collections.Generic;
using Seltalia.Shared;
using Seltalia.Shared.Patching;

/// <summary>
/// Factory which holds all SerializerFactoryGenerics
/// </summary>
public static class Factory
{
    /// <summary>
    /// Created on the first Instance call; each entry wraps an UnknownSerializer for its key type
    /// and is reused for later lookups of that type.
    /// </summary>
    static Dictionary<Type, ISerializerFactory<object>> serializerCache = null;
	
	[DiagDebug]
    public static int _DebugSerializeBlockCallCounter = 0;
    
	[DiagDebug]
    public static int _DebugCloneToCallCounter = 0;
    
	[DiagDebug]
    public static int _DebugMustNotCallDeserialize = 0;
    static Factory()
    {
    }

    public static ISerializerFactory<object> Instance(Type type)
    {
        if (serializerCache == null)
        {
            serializerCache= new Dictionary<Type,ISerializerFactory<object>>();
        }
        ISerializerFactory<object> serializer;
        if(!serializerCache.TryGetValue(type, out serializer))
        {
            serializerCache.Add(type,serializer=new SerializerFactory<object>(new UnknownSerializer(type)));
        }
        return serializer;
    }

    public static T Clone<T>(T original)
    {
        return Clone(original, null);
    }
    public static T Clone<T>(T original, SerializationContext context)
    {
        if(original == null)
            return default(T);
        object cloned = null;
        // Dispatches on the runtime type rather than T, so a Base-typed variable holding a Derived
        // is cloned as Derived; a null context is replaced by a fresh one on every call.
        Instance(original.GetType()).CloneTo(original, ref cloned, context ?? new SerializationContext());
        return (T) cloned;
    }

}
