using System;
using System.Diagnostics;
using System.Reflection;
using UnityEngine;


using Seltalia.Shared;

namespace Seltalia.Evil
{
    /// <summary>
    /// Stores a method by name plus its target so the engine can save it; the resolved MethodInfo
    /// is rebuilt lazily after load.
    /// </summary>
    [Serializable]
    public class SerializableCallback
    {
        [SerializeField]
        string method;
        [SerializeField]
        UnityEngine.Object target;

        /// <summary>
        /// Not saved, so it is null after deserialization until Invoke calls Init.
        /// </summary>
        [NonSerialized]
        MethodInfo methodInfo;

        public SerializableCallback(UnityEngine.Object target, string method)
        {
            this.target = target;
            this.method = method;
            Init();
        }

        public SerializableCallback(Delegate del)
        {
            // Only the method name and an engine object can be saved, so a closure over any other
            // object would lose its target.
            DebugUtils.Assert(del.Target == null || del.Target is UnityEngine.Object, "SerializableCallback must be a static function or a member function of an UnityEngine.Object.");
            this.method = del.Method.Name;
            this.target = del.Target as UnityEngine.Object;
            methodInfo = del.Method;
        }

        public static bool IsValid(SerializableCallback callback)
        {
            // Only the name is checked; the target may still be null or destroyed.
            return callback != null && !string.IsNullOrEmpty(callback.method);
        }

        void Init()
        {
            // Looks up the method on the target's runtime type, so a null target throws here, even
            // for a static method.
            methodInfo = target.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
            if (methodInfo == null) 
            {
                UnityEngine.Debug.LogError("target " + target + " function " + method + " does not exist.");
            }
        }

        /// <summary>
        /// Arguments must match the method's parameters in count and type, or MethodInfo.Invoke
        /// throws.
        /// </summary>
        public object Invoke(params object[] args)
        {
            if (methodInfo == null) 
            {
                Init();
            }
            return methodInfo.Invoke(target, args);
        }
    }
}
