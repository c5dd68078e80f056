using System;
using System.Collections.Generic;
using System.Reflection;
using Logging = Seltalia.Shared.LogSystem.Logging;

namespace Seltalia.Shared
{
    /// <summary>
    /// This class can serialize values to and from string.
    /// It uses the static <see cref="SimpleSerializer.Get"/> methods for this purpose.
    /// </summary>
    /// 
    /// <seealso cref="SimpleSerializer"/>
    public static class SimpleSerializer<T>
    {
        /// <summary>
        /// One lazily found serializer per T. The lazy check is not locked, so two first callers
        /// may each build one.
        /// </summary>
        static ISimpleSerializer<T> instance;

        public static ISimpleSerializer<T> Get()
        {
            if (instance == null)
                instance = Find();
            return instance;
        }

        private static ISimpleSerializer<T> Find()
        {
            // Checks run in order: T serializes itself, enum, a static Parse(string) returning T,
            // a type named like "<T name>SimpleSerializer", then the untyped lookup.
            if (typeof (ISimpleSerializer<T>).IsAssignableFrom(typeof (T)))
                return (ISimpleSerializer<T>) (Activator.CreateInstance<T>());
            if (typeof (T).IsEnum)
                return new ParseToStringSerializer<T>(Enum<T>.Parse);
            MethodInfo parseMethod = typeof (T).GetMethod("Parse", new Type[] {typeof (string)});
            if (parseMethod != null && parseMethod.ReturnType == typeof (T) && parseMethod.IsStatic)
                return new ParseToStringSerializer<T>(parseMethod);
            Type type = TypeUtils.Get(typeof (T).Name + "SimpleSerializer");
            if (type != null && typeof (ISimpleSerializer<T>).IsAssignableFrom(type))
                return (ISimpleSerializer<T>) Activator.CreateInstance(type);
            return new Wrap(SimpleSerializer.Find(typeof (T)));
        }

        internal class Wrap : ISimpleSerializer<T>
        {
            private ISimpleSerializer<object> serializer;

            public Wrap(ISimpleSerializer<object> serializer)
            {
                this.serializer = serializer;
            }

            public string ToSimpleString(T value)
            {
                return serializer.ToSimpleString(value);
            }

            public T FromSimpleString(string value)
            {
                // A null string maps to default(T) without calling the wrapped serializer.
                return value == null ? default(T) : (T)serializer.FromSimpleString(value);
            }
        }
    }

    /// <summary>
    /// This class is used to convert simple values to strings and back. Supported values are <see cref="Enum"/>, <see cref="int"/>, <see cref="float"/>, <see cref="bool"/>.
    /// 
    /// The static methods are proxies to <see cref="SimpleSerializer{T}"/> for the resp type of value. The main difference is, that the proxies use the runtime-type of
    /// the passed value argument, so that e.g. boxed values also work properly
    /// </summary>
    /// 
    /// <seealso cref="SimpleSerializer{T}"/>
    public static class SimpleSerializer
    {
        /// <summary>
        /// Cache of untyped serializers keyed by type. Types with no serializer are cached too, as
        /// the shared NoneSerializer.
        /// </summary>
        private static Dictionary<Type, ISimpleSerializer<object>> cache = new Dictionary<Type, ISimpleSerializer<object>>();
        private static ISimpleSerializer<object> noneSerializer = new NoneSerializer();

        private static ISimpleSerializer<object> Get(Type type)
        {
            ISimpleSerializer<object> serializer;
            if (!cache.TryGetValue(type, out serializer))
                cache.Add(type, serializer = Find(type));
            return serializer;
        }

        internal static ISimpleSerializer<object> Find(Type type)
        {
            if (type == null)
                return noneSerializer;

            if (typeof (ISimpleSerializer<object>).IsAssignableFrom(type))
                return (ISimpleSerializer<object>)Activator.CreateInstance(type);

            if (type.IsEnum)
            { // need special handling: wrapping the call method to return the enum as an object 
                // (when returned enums will be boxed by the normal converter, any type will be int as the value is passed to `object`)
                Type simpleSerType = typeof (ParseToStringSerializerToObj<>).MakeGenericType(type);
                Type enumType = typeof (Enum<>).MakeGenericType(type);
                MethodInfo enumParse = enumType.GetMethod("Parse", new Type[] {typeof (string)});
                return (ISimpleSerializer<object>)Activator.CreateInstance(simpleSerType, enumParse);
            }

            MethodInfo parseMethod = type.GetMethod("Parse", new Type[] {typeof (string)});
            if (parseMethod != null && parseMethod.ReturnType == type && parseMethod.IsStatic)
            {// is there a static Parse(string) method?
                var nt = (typeof (ParseToStringSerializerToObj<>).MakeGenericType(type));
                return (ISimpleSerializer<object>) Activator.CreateInstance(nt, parseMethod);
            }
            {
                // Serializers registered for the type may implement the typed interface only.
                // These are adapted through Unwrap to the object-based interface.
                Type t = TypeUtilsCaches.GetSerializer(type);
                if (t != null)
                {
                    if (typeof (ISimpleSerializer<object>).IsAssignableFrom(t))
                        return (ISimpleSerializer<object>) Activator.CreateInstance(t);
                    foreach (Type intf in t.GetInterfaces())
                    {
                        if (intf.IsGenericType && intf.GetGenericTypeDefinition() == typeof (ISimpleSerializer<>))
                        {
                            Type wrap = typeof (Unwrap<>).MakeGenericType(intf.GetGenericArguments()[0]);
                            return (ISimpleSerializer<object>)Activator.CreateInstance(wrap, Activator.CreateInstance(t));
                        }
                    }
                }
            }
            return noneSerializer;
        }

        public static bool HasSerializer(Type type)
        {
            // HasSerializer is true unless the lookup ended in NoneSerializer.
            return !(Get(type) is NoneSerializer);
        }

        public static string ToString(Type type, object value)
        {
            if (value == null)
                return null;
            return Get(type).ToSimpleString(value);
        }

        public static string ToString<T>(T value)
        {
            if (value == null)
                return null;
            // Uses the runtime type, so a boxed value or a value held as a base type finds its own
            // serializer.
            return Get(value.GetType()).ToSimpleString(value);
        }

        public static object FromString(Type type, string value)
        {
            try
            {
                return Get(type).FromSimpleString(value);
            }
            catch (FormatException e)
            {
                Logging.Error("Format error while parsing '{0}' of type {1}: {2}", value == null ? "<null>" : value, type.Name, e);
                // The error is logged and then rethrown, so callers still see the FormatException.
                throw;
            }
        }

        public static T FromString<T>(string value)
        {
            return SimpleSerializer<T>.Get().FromSimpleString(value);
        }

        /// <summary>
        /// Fallback for unsupported types: every value writes as null and every string reads as
        /// null.
        /// </summary>
        class NoneSerializer : ISimpleSerializer<object>
        {
            public string ToSimpleString(object value)
            {
                return null;
            }

            public object FromSimpleString(string value)
            {
                return null;
            }
        }

        internal class Unwrap<T> : ISimpleSerializer<object>
        {
            private ISimpleSerializer<T> serializer;

            public Unwrap(ISimpleSerializer<T> serializer)
            {
                this.serializer = serializer;
            }

            public string ToSimpleString(object value)
            {
                return value == null ? null : serializer.ToSimpleString((T)value);
            }

            public object FromSimpleString(string value)
            {
                // Reads return the typed result boxed as object. Writes cast back to T, so passing
                // a value of another type throws.
                return serializer.FromSimpleString(value);
            }
        }
    }

    /// <summary>
    /// A few helpers to convert simple values to strings and back. Simple values are basically all value-types (numbers, booleans, structs) and enums, excluding composed values.
    /// </summary>
    public class ParseToStringSerializer<T> : ISimpleSerializer<T>
    {
        private Func<string, T> parser;

        public ParseToStringSerializer(Func<string, T> fn)
        {
            this.parser = fn;
        }

        public ParseToStringSerializer(MethodInfo parseMethod)
        {
            this.parser = (Func<string, T>) Delegate.CreateDelegate(typeof (Func<string, T>), parseMethod);
        }

        public string ToSimpleString(T value)
        {
            return value != null ? value.ToString() : null;
        }

        public T FromSimpleString(string value)
        {
            // A null string gives default(T) without calling the parser, e.g. 0 for int.
            return value == null ? default(T) : parser(value);
        }
    }

    /// <summary>
    /// Same as ParseToStringSerializer, but fixes the type of the value to 'object'.
    /// Used e.g. for enums to allow transparent boxing of the value
    /// </summary>
    public class ParseToStringSerializerToObj<T> : ISimpleSerializer<object>
    {
        private Func<string, T> parser;

        public ParseToStringSerializerToObj(Func<string, T> fn)
        {
            this.parser = fn;
        }

        public ParseToStringSerializerToObj(MethodInfo parseMethod)
        {
            this.parser = (Func<string, T>)Delegate.CreateDelegate(typeof(Func<string, T>), parseMethod);
        }

        public string ToSimpleString(object value)
        {
            return value != null ? value.ToString() : null;
        }

        public object FromSimpleString(string value)
        {
            // The parser result is boxed as T's own type, so enums keep their enum type instead of
            // becoming int.
            return value == null ? default(T) : parser(value);
        }
    }

    public class StringSimpleSerializer : ISimpleSerializer<string>
    {
        public string ToSimpleString(string value)
        {
            return value;
        }

        public string FromSimpleString(string value)
        {
            return value;
        }
    }
}
