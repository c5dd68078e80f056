/*
 * Builds one serializer factory per closed type T and caches it the first time Instance or
 * RawSerializer is read. Non-persistable types get a VoidSerializer. Otherwise the Registry lists
 * are searched custom first, then base, then special, and the first type found is built through
 * its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using Seltalia.Evil.Serializers;
using Seltalia.Evil;
using Seltalia.Shared;

public static class Factory<T>
{
    static SerializerFactory<T> instance;
    static Factory()
    {
    }
    public static ISerializerFactory<T> Instance { get { if (instance == null) instance = CreateInstance(); return instance; } }
    /// <summary>
    /// Shares the cached factory with Instance, so lookups registered after either property is
    /// first read have no effect for this T.
    /// </summary>
    public static ISerializer<T> RawSerializer { get { if (instance == null) instance = CreateInstance(); return instance.Serializer; } }

    static SerializerFactory<T> CreateInstance()
    {
        if(!typeof(T).IsPersistable())
        {
            return new SerializerFactory<T>(new VoidSerializer<T>());
        }
        Type ser = CheckList(Registry.instance.CustomSerializers, typeof(T));
        if (ser == null)
            ser = CheckList(Registry.instance.BaseSerializers, typeof(T));
        if(ser == null)
			ser = CheckList(Registry.instance.SpecialSerializers, typeof(T));
        var constructor = ser.GetConstructor(new Type[0]);
        DebugUtils.Assert(constructor != null, "Serializer " + ser.Name + " is missing default constructor");

        var instance = (ISerializer<T>) constructor.Invoke(new object[0]);
        return new SerializerFactory<T>(instance);
    }

    static Type CheckList(List<GetSerializerType> serializerList, Type toSerialize)
    {
        foreach (var func in serializerList)
        {
            var res = func(toSerialize);
            if(res != null)
            {
                // An open generic answer is closed over T's own generic arguments; for example, an
                // answer X<> becomes X<int> when T is List<int>.
                if (res.IsGenericTypeDefinition)
                    res = res.MakeGenericType(typeof(T).GetGenericArguments());
                return res;
            }
        }
        return null;
    }
}
