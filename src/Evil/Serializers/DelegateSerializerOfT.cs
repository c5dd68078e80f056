/*
 * Converts delegates to and from the textual Block form and clones them, while both binary entry
 * points throw. A delegate whose invocation list has more than one entry is handed to the T[]
 * serializer as an array of single-entry delegates and rebuilt with Delegate.Combine. A single
 * entry is stored as its MethodInfo and, for instance methods, its target object and the target's
 * runtime type, each through the serializer Factory returns for that type. When the method, or the
 * target plus the method, fits in one dotted string, that string is emitted instead.
 * DeserializeBlock tries the shapes in order (one-dot string, longer dotted string, multicast
 * marker, then Target, Method and Class children) and uses the existing delegate passed by
 * reference as the base for nested deserializers.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;


namespace Seltalia.Evil.Serializers
{
    /// <summary>
    /// Serializer that just takes a weak reference to a method or event
    /// </summary>
    public class DelegateSerializer<T> : BaseSerializer<T>
        where T : class
    {
        #region types

        // enumaration of xml nodenames
        private const string XML_NODE_TYPE              = "T";
        private const string XML_MULTICAST              = "MC";
        private const string XML_NODE_TARGET            = "TG";   
        private const string XML_NODE_TARGET_OBJECT     = "O";
        private const string XML_NODE_METHOD            = "M";

        #endregion

        #region methods

        #region SerializeComplete

        /// <summary>
        /// Serializes an object
        /// </summary>
        public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
        {
            // Nothing is written before the throw, so in this class delegates only travel through
            // the Block and text forms or are cloned.
            throw new InvalidOperationException("There is no binary delegate serializer because the binary serializer is used for networking which does not keep track of references");
        }

        #endregion

        #region Deserialize

        /// <summary>
        /// Deserializes an object
        /// </summary>
        public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
        {
            throw new InvalidOperationException("There is no binary delegate serializer because the binary serializer is used for networking which does not keep track of references");
        }

        #endregion

        #endregion

        #region helper

        /// <summary>
        /// A null target selects the overload without a target, which binds a static method; any
        /// non-null target gives a delegate bound to that instance.
        /// </summary>
        private Delegate CreateDelegate(Type delegateType, object target, MethodInfo method)
        {
            if (target != null)
            {
                return Delegate.CreateDelegate(delegateType, target, method);
            }

            return Delegate.CreateDelegate(delegateType, method);
        }

        #endregion

        #region methods block

        /// <summary>
        /// Produces one of four shapes: the multicast array block marked with Multicast, a bare
        /// method string for a static method, an "instance.method" string, or a block with Target,
        /// Method and Class children. When given, the orig delegate supplies the original method,
        /// target and entries, which are passed to nested serializers together with useOriginal.
        /// </summary>
        public override Block SerializeBlock(T o, T orig, bool useOriginal, SerializationContext context)
        {
            var del = o as Delegate;
            var origDel = orig as Delegate;

            // A single-entry delegate also has an invocation list, of length one, so only lists
            // longer than one take the array path and everything else falls through to the
            // single-method form.
            if ((del is MulticastDelegate))
            {
                var delegates = ((MulticastDelegate)del).GetInvocationList();
                if ((delegates != null) && (delegates.Length > 1))
                {
                    // Each invocation entry is itself a delegate of type T, so the cast holds and
                    // the T[] serializer calls back into this class once per entry.
                    T[] delegateArray = delegates.Cast<T>().ToArray();
                    T[] origDelegateArray = null;

                    if ((origDel is MulticastDelegate))
                    {
                        origDelegateArray = ((MulticastDelegate) origDel)
                            .GetInvocationList()
                            .Cast<T>().ToArray();
                    }

                    Block delegatesBlock = Factory<T[]>.Instance.SerializeBlock(delegateArray, origDelegateArray, useOriginal, context);
                    // A simple array block has no children to hold the marker, so it is nested
                    // under Delegates beside the Multicast flag; otherwise the flag joins the
                    // array's own children, and DeserializeBlock tells the two apart by the child
                    // count.
                    if (delegatesBlock.IsSimple)
                    {
                        return Block.Empty.Add("Multicast", "true").Add("Delegates", delegatesBlock);
                    }
                    return delegatesBlock.Add("Multicast", "true");
                }
            }

            var methodBlock = Factory<MethodInfo>.Instance.SerializeBlock(del.Method,
                                                                          origDel != null ? origDel.Method : null,
                                                                          useOriginal,
                                                                          context);
            // Block.Invalid marks a static method with no target; the shortcut below and
            // DeserializeBlock test IsValid to recognise that case.
            var instanceBlock = del.Target != null
                                    ? Factory.Instance(del.Target.GetType()).SerializeBlock(del.Target,
                                                                                            origDel != null
                                                                                                ? origDel.Target
                                                                                                : null,
                                                                                            useOriginal,
                                                                                            context)
                                    : Block.Invalid;
            // Static shortcut: if the method serialized to a plain string with exactly one dot,
            // for example "SimpleComponent.NullMethod", that string is the whole result, and
            // DeserializeBlock's one-dot test turns it back into a static delegate.
            if ((instanceBlock.IsValid == false) && methodBlock.IsSimple && methodBlock.Value != null)
            {
                var sType = methodBlock.Value;
                if (sType.Count(c => c == '.') == 1)
                {
                    return methodBlock;
                }
            }
            // The target's runtime type is serialized with the method's declaring type as the
            // original; the compact form below is tried only when this block comes back invalid.
            var classBlock = del.Target != null
                                 ? Factory<Type>.Instance.SerializeBlock(del.Target.GetType(), del.Method.DeclaringType,
                                                                         useOriginal, context)
                                 : Block.Null;

            // Compacting needs a simple target string, a simple method string containing a dot,
            // and no valid class block; if any of these is missing, the full child block is
            // returned.
            if (instanceBlock.IsSimple && instanceBlock.Value != null &&
                methodBlock.IsSimple && methodBlock.Value != null && methodBlock.Value.Contains(".") &&
                classBlock.IsValid == false)
            {
                // well here we check if the declaring class was the class in which we were serialized...
                // therefore we could skip the class-block as long as the instanceblock does end with the type of the declaring class

                // Example: instance.IsSimple, Value = 74:SimpleExample.SimpleComponent
                //          method.IsSimple, Value = SimpleExample.SimpleComponent.NullMethod
                // => since instance.Value does end with full name of method type (SimpleExample.SimpleComponent) we can
                // => just use this type making the class block useless (we'd just be gonna delete instance string)

                var methodLastDot = methodBlock.Value.LastIndexOf('.');
                // Splitting at the last dot separates the declaring type from the method name, so
                // "A.B.M" gives type "A.B" and method "M".
                var typeFullName = methodBlock.Value.Substring(0, methodLastDot);
                var methodName = methodBlock.Value.Substring(methodLastDot + 1);

                // If the target string ends in ".A.B", e.g. "x.A.B", the result is "x.A.B.M",
                // which DeserializeBlock's multi-dot branch splits back into target "x.A.B" and
                // method "B.M"; the string converts to a simple Block.
                if (instanceBlock.Value.EndsWith("." + typeFullName))
                {
                    return instanceBlock.Value + "." + methodName;
                }
            }

            // DeserializeBlock uses the Class child only when it is valid and otherwise takes the
            // method's declaring type.
            return Block.Empty.
                Add("Target", instanceBlock).
                Add("Method", methodBlock).
                Add("Class", classBlock);
        }

        /// <summary>
        /// Serializes an object's meta data as pure text to provide readability
        /// </summary>
        public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, T o, T orig, bool useOriginal, SerializationContext context, int indentation)
        {
            // Writes the indented text form directly instead of building a Block. Multicast
            // delegates become a braced block holding a child array named Multicast; single
            // delegates become a braced block with Method and, for instance methods, Target and
            // Type. With a null writer nothing at this level is written, but the nested
            // serializers are still called with the same null writer and context.
            var del = o as Delegate;
            var origDel = orig as Delegate;

            if ((del is MulticastDelegate))
            {
                var delegates = ((MulticastDelegate)del).GetInvocationList();
                if ((delegates != null) && (delegates.Length > 1))
                {
                    T[] delegateArray = delegates.Cast<T>().ToArray();
                    T[] origDelegateArray = null;

                    if ((origDel is MulticastDelegate))
                    {
                        origDelegateArray = ((MulticastDelegate)origDel)
                            .GetInvocationList()
                            .Cast<T>().ToArray();
                    }

                    if (sw != null)
                    {
                        Block.WriteNameComplex(sw, name, refId, indentation);
                        Block.WriteSpaces(sw, indentation);
                        sw.WriteLine('{');
                    }

                    // Entries are indented two spaces beyond the enclosing braces.
                    Factory<T[]>.Instance.SerializeBlockToStream(sw, "Multicast", delegateArray, origDelegateArray,
                                                                 useOriginal, context, indentation + 2);

                    if (sw != null)
                    {
                        Block.WriteSpaces(sw, indentation);
                        sw.WriteLine('}');
                    }
                    return;
                }
            }

            if (sw != null)
            {
                Block.WriteNameComplex(sw, name, refId, indentation);
                Block.WriteSpaces(sw, indentation);
                sw.WriteLine('{');
            }

            Factory<MethodInfo>.Instance.SerializeBlockToStream(sw, "Method", del.Method,
                                                                origDel == null ? null : origDel.Method, useOriginal,
                                                                context, indentation);
            if (del.Target != null)
            {
                // The target and its type are always written in full, with no original and
                // useOriginal false, whatever was passed in for the method.
                Factory.Instance(del.Target.GetType()).SerializeBlockToStream(sw, "Target", del.Target, null, false, context, indentation);
                Factory<Type>.Instance.SerializeBlockToStream(sw, "Type", del.Target.GetType(), null, false, context, indentation);
            }

            if (sw != null)
            {
                Block.WriteSpaces(sw, indentation);
                sw.WriteLine('}');
            }
        }

        /// <summary>
        /// Left empty: the delegate is only built in DeserializeBlock, because a delegate cannot be
        /// created before its method and target are resolved.
        /// </summary>
        public override void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
        {
        }

        /// <summary>
        /// Deserializes an object's meta data from pure text
        /// </summary>
        public override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
        {
            // The current value, if any, supplies the previous method and target as bases for
            // nested deserialization.
            var del = obj as Delegate;

            // attempt 1): simple delegate

            // example:
            //  newValueBlock	{SimpleExample.SimpleComponent.OnSimpleStateEnter}	CodeBlock.Block
            //  this	{null}	SerializerAbstract.DelegateSerializer<System.Action>
            if (block.IsSimple && block.Value != null)
            {
                var sType = block.Value;
                // One dot means the static shortcut form written by SerializeBlock, so the
                // MethodInfo is bound with no target.
                if (sType.Count(c => c == '.') == 1)
                {
                    obj = Delegate.CreateDelegate(typeof(T),
                        Factory<MethodInfo>.Instance.DeserializeBlock(block, del == null ? null : del.Method, context)) as T;
                    return;
                }

                // try to resolve it anyway (hacked form in case we don't have the destination code updated no more)
                // if type is determinable and we cant determine the Object (and we cant currently....) then
                // we can only determine the type - which is the last part of the name
                int classIndex = block.Value.LastIndexOf('.');
                // Two or more dots are read as "instance.Type.Method": for "x.A.B.M" the last dot
                // gives classIndex 5 and the dot before it gives typeIndex 3, so the method text
                // is "B.M" and the instance text is "x.A.B".
                if (classIndex != -1)
                {
                    int typeIndex = block.Value.LastIndexOf('.', classIndex - 1);
                    if (typeIndex != -1)
                    {
                        string methodBlockStr = block.Value.Substring(typeIndex + 1);

                        var methInfoResolved = 
                            Factory<MethodInfo>.Instance.DeserializeBlock((Block)methodBlockStr,
                            del == null ? null : del.Method, context);

                        // When the method cannot be resolved, control falls through to the
                        // multicast and child-block checks below with the same block.
                        if (methInfoResolved != null)
                        {
                            string instanceBlockStr = block.Value.Substring(0, classIndex);
                            // The instance text is parsed by the serializer for the method's
                            // declaring type, not for any runtime type of the target.
                            object instanceResolved = Factory.Instance(methInfoResolved.DeclaringType).
                                DeserializeBlock((Block)instanceBlockStr,
                                    del == null ? null : del.Target, context);

                            obj = Delegate.CreateDelegate(typeof(T), instanceResolved, methInfoResolved) as T;
                            
                            return;
                        }
                    }
                }
            }

            // Delegates is used only when it exists and the block has exactly the two children
            // Multicast and Delegates; otherwise the block itself is read as the array.
            if (block.FindChild("Multicast").IsValid)
            {
                Block delegatesBlock = block.FindChild("Delegates");
                if (!delegatesBlock.IsValid || block.Children.Count() != 2)
                {
                    delegatesBlock = block;
                }
                // When obj is multicast, its existing invocation list is the base array, so nested
                // deserialization can update the entries.
                var delegates = Factory<T[]>.Instance.DeserializeBlock(delegatesBlock,
                                                                       (del is MulticastDelegate)
                                                                           ? ((MulticastDelegate)del).
                                                                                 GetInvocationList().Cast<T>().ToArray()
                                                                           : null,
                                                                       context);
                // A null array leaves obj unchanged.
                if (delegates == null)
                {
                    return;
                }
                // Delegate.Combine keeps the array order, which is the order GetInvocationList
                // gave at serialization.
                obj = Delegate.Combine(delegates.Cast<Delegate>().ToArray()) as T;
                return;
            }

            var classBlock = block.FindChild("Class");
            var targetBlock = block.FindChild("Target");
            var methodBlock = block.FindChild("Method");

            // The method is resolved first because its declaring type is the fallback type for the
            // target.
            var method = Factory<MethodInfo>.Instance.DeserializeBlock(methodBlock, del == null ? null : del.Method,
                                                                       context);
            // Without a method no delegate can be built, so obj keeps its old value after the
            // error is reported.
            if (method == null)
            {
                Error("We couldn't deserialize the MethodInfo, therefore we couldn't deserialize target object - this may break the game because target could be a reference (SerializationContext) {0}", block.ToString());
                return;
            }

            // The base for the Class block is the old target's runtime type, the old method's
            // declaring type for a static delegate, or null when there is no old delegate.
            var targetInstanceType = del == null
                                         ? null
                                         : del.Target == null ? del.Method.DeclaringType : del.Target.GetType();
            var targetType = classBlock.IsValid
                                 ? Factory<Type>.Instance.DeserializeBlock(classBlock, targetInstanceType, context)
                                 : method.DeclaringType;

            var targetInstance =
                Factory.Instance(targetType).DeserializeBlock(targetBlock, del == null ? null : del.Target, context);

            DebugUtils.Assert(targetInstance != null || !targetBlock.IsValid,
                              "Could not deserialize target of non-static delegate: {0}", block.ToString());

            // A null target is accepted only when no Target block exists, which marks a static
            // method; a Target block that yields null leaves obj unchanged after the assertion.
            if (targetInstance != null || !targetBlock.IsValid)
            {
                obj = Delegate.CreateDelegate(typeof(T), targetInstance, method) as T;
            }
        }

        /// <summary>
        /// Builds a delegate bound to the same method whose target is a clone of the original
        /// target; c is replaced, not merged into.
        /// </summary>
        public override void CloneTo(T orig, ref T c, SerializationContext context)
        {
            Delegate del = orig as Delegate;
            Delegate cloned = c as Delegate;

            // A multicast delegate is cloned entry by entry and recombined in the same order.
            var entries = del.GetInvocationList();
            // Each entry is cloned through this same method into a fresh null slot, so every entry
            // takes the single-entry path below before recombination.
            if (entries.Length > 1)
            {
                Delegate[] clonedEntries = new Delegate[entries.Length];
                for (int i = 0; i < entries.Length; i++)
                {
                    T entry = null;
                    CloneTo(entries[i] as T, ref entry, context);
                    clonedEntries[i] = entry as Delegate;
                }
                c = Delegate.Combine(clonedEntries) as T;
                return;
            }

            // A static delegate holds no object state, so the original instance is reused as the
            // clone.
            if (del.Target == null)
            {
                cloned = del;
            }
            else
            {
                object newTarget = null;

                // The target's runtime type selects the serializer, so a derived target type is
                // cloned as itself.
                Factory.Instance(del.Target.GetType()).CloneTo(del.Target, ref newTarget, context);

                cloned = (cloned = Delegate.CreateDelegate(del.GetType(), newTarget, del.Method));
            }

            c = cloned as T;
        }

        #endregion
    }
}
