using System;
using UnityEngine;
using Light = UnityEngine.Light;

using Seltalia.Shared;

namespace Seltalia.Evil
{
    // Code to help Unity serialize actions. Because Unity doesn't know how to serialize delegates,
    // we need to resort to intermediate types for serializable actions.

    [Serializable]
    public class SerializableFunction_BrainInstruction : SerializableFunction<BrainInstruction>
    {
        /// <summary>
        /// Concrete non-generic subclasses exist because the engine serializer does not save open
        /// generic fields.
        /// </summary>
        public SerializableFunction_BrainInstruction(Func<BrainInstruction> function) : base(function) { }

        public static implicit operator SerializableFunction_BrainInstruction(Func<BrainInstruction> fn)
        {
            // A null function converts to a null field rather than a wrapper with no method.
            return fn != null ? new SerializableFunction_BrainInstruction(fn) : null;
        }
    }

    [Serializable]
    public class SerializableFunction_Bool : SerializableFunction<bool>
    {
        /// <summary>
        /// Target must be non-null; the method is resolved on its type at construction.
        /// </summary>
        public SerializableFunction_Bool(UnityEngine.Object target, string method) : base(target, method) { }
        public SerializableFunction_Bool(Func<bool> function) : base(function) { }

        /// <summary>
        /// Lets a Func&lt;bool&gt; be assigned straight to a field of this type.
        /// </summary>
        public static implicit operator SerializableFunction_Bool(Func<bool> fn)
        {
            return fn != null ? new SerializableFunction_Bool(fn) : null;
        }

    }
}
