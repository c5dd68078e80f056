/*
 * Describes one synchronized field or property of a server component and builds the matching typed
 * synch object for it by reflection. CreateSynchInfoServer resolves the class names and finds the
 * member on the implementing class. It then creates SynchItemServer<T>, or
 * SynchItemIEnumerableServer<T, U> for a collection or array with one element type, with a null
 * component. Clone produces a copy bound to a real component instance. That copy is then driven
 * through the abstract CheckValueChange, IsDirty and Serialize members.
 */
using System;
using System.IO;
using System.Reflection;
using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Internal.Server
{
    /// <summary>Data of Server Serialization classes</summary>
    public abstract class SynchInfoServer
    {
        /// <summary>
        /// Built in the constructor as the declaring type's name, a dot and the member name, for
        /// example Bar.Foo for member Foo declared in Bar.
        /// </summary>
        public readonly string ProfilerName;
        /// <summary>
        /// The profiler name prefixed by the synch ID in brackets, for example [7] Bar.Foo for ID
        /// 7; GetProfilerString and ToString both return it.
        /// </summary>
        public readonly string DebugName;
        public readonly Type DeclType;
        public readonly Type ImplType;
        public readonly Type DervType;
        public readonly ushort SynchID;
        public readonly MemberInfo ImplMemberInfo;
        /// <summary>
        /// The only writable field; the subclass constructor sets it to its type argument, which
        /// for the collection form is List&lt;U&gt; rather than the member's own type.
        /// </summary>
        public Type ServerType;

        public abstract bool IsDirty();

        /// <summary>
        /// Returns a fresh synch of the same concrete class for the given component, keeping ID,
        /// member and types; its dirty flag and value start anew.
        /// </summary>
        public abstract SynchInfoServer Clone(IComponent compInstance);
        public abstract void CheckValueChange();
        public abstract void Serialize(BinaryWriter outStream);

        protected SynchInfoServer(ushort synchID, MemberInfo implMemberInfo, Type declaringClass, Type implementingClass,
                                  Type derivedClass)
        {
            SynchID = synchID;
            ImplMemberInfo = implMemberInfo;
            DeclType = declaringClass;
            ImplType = implementingClass;
            DervType = derivedClass;
            ProfilerName = string.Format("{0}.{1}", DeclType.Name, ImplMemberInfo.Name);
            DebugName = string.Format("[{0}] {1}", SynchID, ProfilerName);
        }

        public string GetProfilerString()
        {
            return DebugName;
        }

        public override string ToString()
        {
            return DebugName;
        }

        /// <summary>
        /// Returns null when the implementing class name does not resolve or the member is not
        /// found on it; only the implementing class is checked for null here.
        /// </summary>
        public static SynchInfoServer CreateSynchInfoServer(ushort synchID, string declClassName,
                                                            string exactPropertyName, string implClassName,
                                                            string dervClassName)
        {
            var declType = TypeUtils.Get(declClassName);
            var implClass = TypeUtils.Get(implClassName);
            var dervClass = TypeUtils.Get(dervClassName);

            if (implClass == null)
                return null;

            // Fields are searched before properties, and both public and non-public instance
            // members are accepted.
            MemberInfo props = implClass.GetField(exactPropertyName,
                                                  BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            if (props == null)
            {
                props = implClass.GetProperty(exactPropertyName,
                                              BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                // A found property must have a getter, because the synch later reads the member's
                // current value from the component.
                LoggingBase<IComponent>.Assert(props == null || (props as PropertyInfo).CanRead,
                       "[Synch] or [SynchDerived] annotated Property must be readable: \"{0}\" in class \"{1}\"",
                       exactPropertyName, implClassName);
            }

            LoggingBase<IComponent>.Assert(props != null, "Could not find [Synch] or [SynchDerived] annotated Field/Property \"{0}\" in class \"{1}\"",
                  exactPropertyName, implClassName);

            // Without a member no synch can be built, so null is returned after the assertion.
            if (props == null)
                return null;

            LoggingBase<IComponent>.Assert(TypeUtils.GetCustomAttribute<SynchAttribute>(props) != null || TypeUtils.GetCustomAttribute<SynchDerivedAttribute>(props) != null,
                "Missing [Synch] or [SynchDerived] for: [{0}] {1}.{2}", synchID, declClassName, exactPropertyName, implClassName);

            MemberInfo memberinfo = props;

            Type memberType = ClassTools.GetMemberType(memberinfo);

            // Only generic or array types that also implement IEnumerable take the collection
            // path; string is enumerable but neither generic nor an array, so it stays a plain
            // value synch.
            if (memberType.IsGenericType || memberType.IsArray)
            {
                if (typeof(System.Collections.IEnumerable).IsAssignableFrom(memberType))
                {
                    Type Arguments = null;

                    // For a generic type with more than one argument, Arguments stays null, and
                    // the member falls through to the plain value synch below.
                    if (memberType.IsGenericType)
                    {
                        var args = memberType.GetGenericArguments();
                        LoggingBase<IComponent>.Assert(args.Length == 1, "Do we allow more than one generic Type for an IEnumerable [Synch]? -- Ask Tobias");
                        if (args.Length == 1)
                        {
                            Arguments = args[0];
                        }
                    }
                    else if (memberType.IsArray)
                    {
                        // Arrays use their element type, so Buff[] becomes
                        // SynchItemIEnumerableServer<Buff[], Buff>, just as List<Buff> does
                        // through its single generic argument.
                        Arguments = memberType.GetElementType();
                    }

                    if (Arguments != null)
                    {
                        var synchIEnumerableItemServerType = typeof(SynchItemIEnumerableServer<,>).MakeGenericType(memberType, Arguments);
                        // The arguments must follow the constructor's order: ID, member,
                        // component, declaring, implementing, derived. The component is null here
                        // and is supplied later through Clone.
                        return (SynchInfoServer)Activator.CreateInstance(synchIEnumerableItemServerType, synchID,
                            memberinfo, null, declType, implClass, dervClass);
                    }
                }
            }

            // Non-collection members, and collections left without a single element type, get
            // SynchItemServer<T> over the member's exact type.
            var synchItemServerType = typeof(SynchItemServer<>).MakeGenericType(ClassTools.GetMemberType(memberinfo));

            return (SynchInfoServer)Activator.CreateInstance(synchItemServerType, synchID,
                        memberinfo, null, declType, implClass, dervClass);
        }
    }
}
