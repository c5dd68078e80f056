using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;


using Seltalia.Shared;

namespace Seltalia.Evil
{
	// A System.Action can't be serialized. With typed function pointer
	// serializable classes for various functions we can support relatively safe serialization. 

    public abstract class SerializableFunctionBase
    {
        [SerializeField]
        protected string method;
        [SerializeField]
        protected UnityEngine.Object target;

        protected SerializableFunctionBase()
        {
        }

        public static bool IsValid(SerializableFunctionBase callback)
        {
            return callback != null && !string.IsNullOrEmpty(callback.method);
        }
    }

    public abstract class SerializableFunction<T> : SerializableFunctionBase
    {
        /// <summary>
        /// Saved only for static methods, whose target is null and cannot supply the declaring
        /// type.
        /// </summary>
        [SerializeField]
        string targetTypeName;

        /// <summary>
        /// Not saved; rebuilt from method and target by Init on first Invoke after load.
        /// </summary>
        [NonSerialized]
        Func<T> function;

        public SerializableFunction(UnityEngine.Object target, string method)
        {
            // A static method with a null target has no type to search, hence the assert.
            DebugUtils.Assert(target != null, "Can't know the type of the static method '" + method + "'");
            this.target = target;
            this.method = method;
            Init();
        }

        public SerializableFunction(Func<T> function)
        {
            // Closures and lambdas over non-engine objects cannot be restored after a save.
            DebugUtils.Assert(function.Target == null || function.Target is UnityEngine.Object, "SerializableCallback must be a static function or a member function of an UnityEngine.Object.");
            this.method = function.Method.Name;
            this.target = function.Target as UnityEngine.Object;
            // The declaring type is recorded only when there is no target to recover it from.
            this.targetTypeName = target == null ? TypeUtils.GetStorage(function.Method.DeclaringType) : null;
            // Kept as given, so Invoke needs no lookup until the object is reloaded.
            this.function = function;
        }

        public override string ToString()
        {
            if (target != null)
            {
                return target.GetType().Name + "." + method;
            }

            return targetTypeName + "." + method;
        }

        public string ToString(UnityEngine.Object skipIfTargetEqualsThis) 
        {
            if (target == skipIfTargetEqualsThis) 
            {
                return method;
            }

            // A static method declared on the same type as the given object is also shortened to
            // its bare name.
            if (target == null && skipIfTargetEqualsThis != null && skipIfTargetEqualsThis.GetType().Name == targetTypeName)
            {
                return method;
            }

            return ToString();
        }

        void Init()
        {
            var t = target != null ? target.GetType() : TypeUtils.Get(targetTypeName);
            DebugUtils.Assert(t != null, "{0}: Could not retrieve the type in which function '{1}' is.", target, method);

            var methodInfo = t.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            if (methodInfo == null)
            {
                UnityEngine.Debug.LogError("target " + target + " function " + method + " does not exist.");
                // A missing method yields a function returning default(T) instead of failing on
                // every call.
                function=()=>default(T);
            }
            else if (methodInfo.IsStatic)
            {
                // Static methods bind without a target; instance ones bind to the saved target.
                function = Delegate.CreateDelegate(typeof(Func<T>), methodInfo) as Func<T>;
            }
            else
            {
               function = Delegate.CreateDelegate(typeof(Func<T>), target, methodInfo) as Func<T>;
            }
        }
        public T Invoke()
        {
            if (function == null)
            {
                Init();
            }
            return function();
        }
    }
}
