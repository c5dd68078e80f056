/*
 * Server-side synch objects hold the last value known for one component member and write it to a
 * stream when it has changed. A caller either pushes a value through SetDirty or lets
 * CheckValueChange read the member from the component and compare. Either way the dirty flag is
 * raised, and the next Serialize writes the synch ID followed by the value, then clears the flag.
 * The collection subclass keeps its value as a List<U> copy, so element changes inside the
 * component's collection show up as differences.
 */
using Seltalia.Server;
using Seltalia.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Seltalia.Internal.Server
{
    /// <summary>
    ///     This is the server-side implementation of a Synch. See SynchItem for the client counterpart.
    /// </summary>
    public class SynchItemServer<T> : SynchInfoServer
    {
        public readonly IComponent ComponentInstance;
        /// <summary>
        /// Starts true, so the first Serialize after construction or Clone always writes the value,
        /// even while it is still the default.
        /// </summary>
        protected bool isDirty = true;

        public SynchItemServer(ushort synchID, MemberInfo implMemberInfo, IComponent compInstance,
                               Type declaringClass, Type implementingClass, Type derivedClass)
            : base(synchID, implMemberInfo, declaringClass, implementingClass, derivedClass)
        {
            ComponentInstance = compInstance;
            ServerType = typeof(T);
        }

        public T Value { get; protected set; }

        public override SynchInfoServer Clone(IComponent compInstance)
        {
            return new SynchItemServer<T>(SynchID, ImplMemberInfo, compInstance, DeclType, ImplType, DervType);
        }

        public override bool IsDirty()
        {
            return isDirty;
        }

        /// <summary>
        /// Asserts the member has no ConstantAttribute, then marks dirty and stores the value
        /// without comparing it, so an equal value is still written again.
        /// </summary>
        public void SetDirty(T newValue)
        {
            LoggingBase<IComponent>.Assert(TypeUtils.GetCustomAttribute<ConstantAttribute>(ImplMemberInfo) == null,
                   "You cannot call SetDirty on a [Constant] value: {0}", ToString());

            isDirty = true;
            Value = newValue;
        }

        public override void CheckValueChange()
        {
            var foundInComponent = (T)ClassTools.GetValue(ImplMemberInfo, ComponentInstance);

            // The static object.Equals treats two nulls as equal and otherwise uses the value's
            // own Equals, which for a class without an override means the same instance.
            if (!Equals(foundInComponent, Value))
            {
                isDirty = true;
                Value = foundInComponent;
            }
        }

        public override void Serialize(BinaryWriter outStream)
        {
            if (isDirty)
            {
                // Cleared before writing: a dirty synch writes once per Serialize call, and a
                // clean one writes nothing, not even its ID.
                isDirty = false;

                ProfilerShared.Start(ProfilerType.ServerSynch, GetProfilerString());
                // Each record in the stream is the ID followed directly by the value.
                Factory<ushort>.Instance.SerializeComplete(SynchID, outStream, null);

                // Sanity Checks for Entity
                if (typeof(T) == typeof(Entity))
                {
                    var entity = Value as Entity;
                    // A null entity passes this check. Only an entity at Destroyed, where
                    // Entity.Valid ends, is flagged.
                    LoggingBase<Entity>.Assert(entity, entity == null || entity.Lifetime < Entity.LifetimeEn.Destroyed,
                            "Trying to serialize an invalid entity {0} to the client: ", ToString());
                }

                Factory<T>.Instance.SerializeComplete(Value, outStream, null);

                ProfilerShared.Stop(ProfilerType.ServerSynch, GetProfilerString());
            }
        }
    }


    /// <summary>
    /// T is the member's declared collection type and U its element type; the stored and serialized
    /// value is always a List&lt;U&gt;, whatever T is.
    /// </summary>
    public class SynchItemIEnumerableServer<T, U> : SynchItemServer<List<U>> where T : IEnumerable<U>
    {
        public SynchItemIEnumerableServer(ushort synchID, MemberInfo implMemberInfo, IComponent compInstance,
                                          Type declaringClass, Type implementingClass, Type derivedClass)
            : base(synchID, implMemberInfo, compInstance, declaringClass, implementingClass, derivedClass)
        { }


        public override SynchInfoServer Clone(IComponent compInstance)
        {
            return new SynchItemIEnumerableServer<T, U>(SynchID, ImplMemberInfo, compInstance, DeclType,
                                                        ImplType, DervType);
        }

        public override void CheckValueChange()
        {
            var foundInComponent = (T)ClassTools.GetValue(ImplMemberInfo, ComponentInstance);

            // Both sides null counts as unchanged and leaves nothing to copy.
            if (foundInComponent == null && Value == null)
            {
                return;
            }


            // The two null checks come first, so SequenceEqual is only reached when both sides are
            // non-null.
            if ((foundInComponent != null && Value == null)
                || (foundInComponent == null && Value != null)
                || !foundInComponent.SequenceEqual(Value))
            {
                isDirty = true;
                // A new list is built instead of keeping the component's reference, so later edits
                // to that collection differ from the copy; adding a fourth item to a three-item
                // list makes SequenceEqual fail on the next check.
                Value = foundInComponent == null ? null : new List<U>(foundInComponent);
            }
        }

        public override void Serialize(BinaryWriter outStream)
        {
            if (isDirty)
            {
                isDirty = false;

                ProfilerShared.Start(ProfilerType.ServerSynch, GetProfilerString());
                Factory<ushort>.Instance.SerializeComplete(SynchID, outStream, null);

                // Written through the List<U> serializer, so arrays and other collections reach
                // the stream as a list.
                Factory<List<U>>.Instance.SerializeComplete(Value, outStream, null);

                ProfilerShared.Stop(ProfilerType.ServerSynch, GetProfilerString());
            }
        }
    }
}
