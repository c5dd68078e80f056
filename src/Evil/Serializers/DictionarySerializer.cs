/*
 * Serializes Dictionary<T, U> values to a binary stream, to Block text and to indented text, and
 * clones them. The static class maps any closed Dictionary<,> type to the open
 * DictionarySerializer<,> definition and returns null for all other types. The binary form is a
 * reference check, the entry count and then each key followed by its value, each through Factory's
 * serializer for its type. The text forms record only differences from an original dictionary:
 * entries whose value equals the original are skipped, and keys missing from obj are written with
 * the "<removed>" marker. DeserializeBlock applies these to an existing dictionary in place, and
 * each dictionary created here uses EvilGenericComparer for value-type keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Seltalia.Shared;
using System.Text;
using Seltalia.Evil;

namespace Seltalia.Evil.Serializers
{
    public static class DictionarySerializer
    {
        public static Type GetSerializerType(Type toSerialize)
        {
            // The open definition is returned without type arguments.
            if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                return typeof(DictionarySerializer<,>);
            }
            else
            {
                return null;
            }
        }
    }

    public class DictionarySerializer<T, U> : BaseSerializer<Dictionary<T, U>>
    {
        #region methods

        #region serializecomplete

        public override void SerializeComplete(Dictionary<T, U> obj, BinaryWriter outStream, SerializationContext context)
        {
            // When SerializeRef returns true, nothing else is written; Deserialize checks
            // DeserializeRef at the same point, so reader and writer stay aligned.
            if(SerializeRef(obj, outStream, context))
            {
                return;
            }

            // The count comes first so the reader knows how many key and value pairs follow.
            Factory<int>.Instance.SerializeComplete(obj.Count, outStream, context);
            
            foreach (var kvp in obj)
            {
                Factory<T>.Instance.SerializeComplete(kvp.Key, outStream, context);
                Factory<U>.Instance.SerializeComplete(kvp.Value, outStream, context);
            }
        }

        #endregion

        #region deserialize
        public override void Deserialize(ref Dictionary<T, U> inoutValue, BinaryReader inStream, SerializationContext context)
        {
            if(DeserializeRef(ref inoutValue, inStream, context))
            {
                return;
            }

            int count = Factory<int>.Instance.Deserialize(inStream, context);

            // A new dictionary always replaces inoutValue, discarding any instance passed in.
            if (typeof(T).IsValueType)
            {
                inoutValue = new Dictionary<T, U>(EvilGenericComparer<T>.Default);
            }
            else
            {
                inoutValue = new Dictionary<T, U>();
            }
            for (int i = 0; i < count; ++i)
            {
                T key = Factory<T>.Instance.Deserialize(inStream, context);
                U val = Factory<U>.Instance.Deserialize(inStream, context);
                // Add throws ArgumentException if the comparer sees the same key twice.
                inoutValue.Add(key,val);
            }
        }
        #endregion
        #region SerializeBlock

        public override Block SerializeBlock(Dictionary<T, U> obj, Dictionary<T, U> original, bool useOriginal, SerializationContext context)
        {
            var partBlocks = new List<Pair<Block, Block>>();

            // With no original, every entry counts as changed and nothing is reported as removed.
            if(original == null)
            {
                if (typeof(T).IsValueType)
                {
                    original = new Dictionary<T, U>(EvilGenericComparer<T>.Default);
                }
                else
                {
                    original = new Dictionary<T, U>();
                }
            }

            // These flags pick the output shape once all entries are seen; a single entry that
            // does not qualify clears a flag for the whole dictionary.
            bool simpleKey = true; // if all keys are simple we can also use object initializer
            bool allStrings = true; // do we just have strings and can save some blocks?
            foreach (KeyValuePair<T, U> kvp in obj)
            {
                U origVal = default(U);
                // An entry is skipped only when useOriginal is set, the original has the key and
                // the values are equal under EqualityComparer<U>.Default; with useOriginal false,
                // the lookup is never made and origVal stays default(U).
                if (useOriginal && original.TryGetValue(kvp.Key, out origVal))
                {
                    if (EqualityComparer<U>.Default.Equals(kvp.Value, origVal))
                    {
                        continue;
                    }
                }

                // serialize key block
                Block keyBlock = Factory<T>.Instance.SerializeBlock(kvp.Key, default(T), false, context);

                // serialize value block (use the original)
                Block valBlock = Factory<U>.Instance.SerializeBlock(kvp.Value, origVal, false, context);

                Assert((valBlock.IsValid == true), "valBlock is invalid: can this ever happen? If so, what to do? Ask Alex or Sam...");

                // evaluate class member access early on
                simpleKey &= ((keyBlock.IsSimple == true) && (keyBlock.IsEmpty == false));
                allStrings &= (IsOneStringPossible(keyBlock) && IsOneStringPossible(valBlock));

                // add block
                partBlocks.Add(Pair.Create(keyBlock, valBlock));
            }

            // Keys present in the original but not in obj are emitted with the "<removed>" marker,
            // even when useOriginal is false.
            if (original != null)
            {
                foreach (KeyValuePair<T, U> kvp in original)
                {
                    if (obj.ContainsKey(kvp.Key) == false)
                    {
                        // serialize key block
                        Block keyBlock = Factory<T>.Instance.SerializeBlock(kvp.Key, default(T), false, context);
                        partBlocks.Add(Pair.Create(keyBlock, Block.Simple("<removed>")));
                        simpleKey &= ((keyBlock.IsSimple == true) && (keyBlock.IsEmpty == false));
                        allStrings &= (IsOneStringPossible(keyBlock));
                    }
                }
            }

            // No changes and no removals give Block.Empty.
            if (partBlocks.Count == 0)
            {
                return Block.Empty;
            }

            // In the one-string shape, keys "a" and "b" with values "1" and "<removed>" give "a=1
            // b=<removed>", which DeserializeBlock splits on spaces and then on '='.
            if (allStrings == true)
            {
                StringBuilder builder = new StringBuilder();
                foreach (var item in partBlocks)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }
                    builder.Append(item.First.Value).Append('=').Append(item.Second.Value);
                }
                return builder.ToString();
            }

            // A lone key named "Item" is switched to the Item form, because DeserializeBlock reads
            // a block whose children are all named Item as Key and Value pairs.
            if((simpleKey == true) && (partBlocks.Count == 1))
            {
                // just one...
                var item = partBlocks.First();

                if(item.First.Value == "Item")
                {
                    // nope
                    simpleKey = false;
                }
            }

            // Each entry becomes either a child named by its key text that holds the value block,
            // or an Item child with Key and Value.
            Block b = Block.Empty;
            foreach (Pair<Block, Block> item in partBlocks)
            {
                if (simpleKey)
                {
                    b = b.Add(item.First.Value, item.Second);
                }
                else
                {
                    b = b.Add("Item", Block.Empty.Add("Key", item.First).Add("Value", item.Second));
                }
            }
            return b;
        }

        /// <summary>
        /// Writes an empty block as "name = {}", a simple block on the same line after "name = ",
        /// and a complex block on the lines after the name.
        /// </summary>
        private void WriteBlock(StreamWriter sw, string name, ref Block block, int indentation)
        {
            if (block.IsEmpty)
            {
                Block.WriteSpaces(sw, indentation);
                sw.WriteLine("{0} = {1}", name, "{}");
                return;
            }
            else if (block.IsSimple)
            {
                Block.WriteSpaces(sw, indentation);
                sw.Write("{0} = ", name);
                block.WriteString(sw, indentation, false, false);
                sw.WriteLine();
            }
            else
            {
                Block.WriteSpaces(sw, indentation);
                sw.WriteLine(name);
                block.WriteString(sw, indentation, false, false);
                sw.WriteLine();
            }
        }

        /// <summary>
        /// Wraps a key and a value as an Item block, with both parts indented two spaces beyond the
        /// braces.
        /// </summary>
        private void WriteItem(StreamWriter sw, ref Block key, ref Block value, int indentation)
        {
            Block.WriteSpaces(sw, indentation);
            sw.WriteLine("Item");
            Block.WriteSpaces(sw, indentation);
            sw.WriteLine('{');
            WriteBlock(sw, "Key", ref key, indentation + 2);
            WriteBlock(sw, "Value", ref value, indentation + 2);
            Block.WriteSpaces(sw, indentation);
            sw.WriteLine('}');
        }

        /// <summary>
        /// The text form always uses the Item, Key, Value layout; it has neither the one-string
        /// shape nor the key-named shape of SerializeBlock. Changed entries are filtered as in
        /// SerializeBlock, and removed keys are written only when sw is not null, because WriteItem
        /// writes to it directly.
        /// </summary>
        public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, Dictionary<T, U> obj, Dictionary<T, U> original, bool useOriginal, SerializationContext context, int indentation)
        {
            if (original == null)
            {
                if (typeof(T).IsValueType)
                {
                    original = new Dictionary<T, U>(EvilGenericComparer<T>.Default);
                }
                else
                {
                    original = new Dictionary<T, U>();
                }
            }

            if (sw != null)
            {
                Block.WriteNameComplex(sw, name, refId, indentation);
                Block.WriteSpaces(sw, indentation);
                sw.WriteLine('{');
            }

            foreach (KeyValuePair<T, U> kvp in obj)
            {
                U origVal = default(U);
                if (useOriginal && original.TryGetValue(kvp.Key, out origVal))
                {
                    if (EqualityComparer<U>.Default.Equals(kvp.Value, origVal))
                    {
                        continue;
                    }
                }

                if (sw != null)
                {
                    Block.WriteSpaces(sw, indentation + 2);
                    sw.WriteLine("Item");
                    Block.WriteSpaces(sw, indentation + 2);
                    sw.WriteLine('{');
                }

                // serialize key block
                Factory<T>.Instance.SerializeBlockToStream(sw, "Key", kvp.Key, default(T), false, context, indentation + 2);

                // serialize value block (use the original)
                Factory<U>.Instance.SerializeBlockToStream(sw, "Value", kvp.Value, origVal, false, context,
                                                           indentation + 2);
                if (sw != null)
                {
                    Block.WriteSpaces(sw, indentation + 2);
                    sw.WriteLine('}');
                }
            }

            if ((sw != null) && (original != null))
            {
                foreach (KeyValuePair<T, U> kvp in original)
                {
                    if (obj.ContainsKey(kvp.Key) == false)
                    {
                        // The key is first turned into a Block because WriteItem takes blocks, not
                        // values.
                        Block keyBlock = Factory<T>.Instance.SerializeBlock(kvp.Key, default(T), false, context);
                        Block removed = Block.Simple("<removed>");
                        WriteItem(sw, ref keyBlock, ref removed, indentation);
                    }
                }
            }

            if (sw != null)
            {
                Block.WriteSpaces(sw, indentation);
                sw.WriteLine('}');
            }
        }

        #endregion

        /// <summary>
        /// A block can join the one-string form only if it is a valid, non-empty simple value with
        /// no space and no '=', the two separators DeserializeBlock splits on.
        /// </summary>
        private bool IsOneStringPossible(Block block)
        {
            if (block.IsSimple == false || block.IsValid == false || block.IsEmpty)
            {
                return false;
            }
            if (block.Value.Contains(" ") || block.Value.Contains("="))
            {
                return false;
            }
            return true;
        }

        #region CreateInstanceFromBlock

        /// <summary>
        /// A dictionary is created only when obj is null; an existing one is kept so
        /// DeserializeBlock can apply changes to it.
        /// </summary>
        public override void CreateInstanceFromBlock(ref Dictionary<T, U> obj, Block block, SerializationContext context)
        {
            if (obj == null)
            {
                if (typeof(T).IsValueType)
                {
                    obj = new Dictionary<T, U>(EvilGenericComparer<T>.Default);
                }
                else
                {
                    obj = new Dictionary<T, U>();
                }
            }
        }

        #endregion

        #region DeserializeBlock

        public override void DeserializeBlock(ref Dictionary<T, U> obj, Block block, SerializationContext context)
        {
            // All shapes are first gathered into a map from key block to value block; a later
            // duplicate key block overwrites an earlier one.
            var listing = new Dictionary<Block, Block>(EvilGenericComparer<Block>.Default);
            if (block.IsSimple)
            {
                // A null or empty simple value means no changes and leaves obj as it is.
                string[] items = (block.Value ?? string.Empty).Split(' ');
                if(items.Length == 1 && items[0] == string.Empty)
                {
                    return;
                }
                foreach (string item in items)
                {
                    // Each token is "key=value", so "a=1" gives key block "a" and value block "1"
                    // through the implicit string conversion.
                    string[] kvp = item.Split('=');
                    listing[kvp[0]] = kvp[1];
                }
            }
            else
            {
                // If any child has a name other than Item, every child is read as a key-named
                // entry; only when all children are named Item are their Key and Value children
                // used.
                bool useObjectInit = block.Children.Any(c => (c.Name != "Item"));
                foreach (Block childBlock in block.Children)
                {
                    if (useObjectInit)
                    {
                        listing[childBlock.Name] = childBlock;
                    }
                    else
                    {
                        listing[childBlock.FindChild("Key")] = childBlock.FindChild("Value");
                    }
                }
            }

            foreach(KeyValuePair<Block, Block> kvp in listing)
            {
                // deserialize key from block
                T key = Factory<T>.Instance.DeserializeBlock(kvp.Key, default(T), context);
                // Keys that deserialize to null are skipped after the assertion.
                Assert(key != null, "key is null (Block: {0})", kvp.Key.ToString());

                if(key == null)
                {
                    continue;
                }

                U existingVal;
                // The current value, or default(U) if the key is absent, is the base for
                // deserializing the new value, so a partial value block updates it.
                obj.TryGetValue(key, out existingVal);

                // The removed marker deletes the key instead of deserializing a value.
                if ((kvp.Value == "<removed>"))
                {
                    obj.Remove(key);
                    continue;
                }

                U val = Factory<U>.Instance.DeserializeBlock(kvp.Value, existingVal, context);
                obj[key] = val;
            }
        }
        #endregion

        #region CloneTo

        /// <summary>
        /// A clone is created only if none is passed in; a passed clone keeps keys that the
        /// original lacks, and matching keys are overwritten.
        /// </summary>
        public override void CloneTo(Dictionary<T, U> original, ref Dictionary<T, U> clone, SerializationContext context)
        {
            if(clone == null)
            {
                if(typeof(T).IsValueType)
                {
                    clone = new Dictionary<T, U>(EvilGenericComparer<T>.Default);
                }
                else
                {
                    clone = new Dictionary<T, U>();
                }
            }

            // The original and clone pair is registered with the context before any entry is
            // cloned.
            if (context != null)
            {
                context.RefAwareness.AddCloneReference(original, clone);
            }

            foreach (KeyValuePair<T, U> kvp in original)
            {
                T cloneKey = default(T);
                U cloneVal = default(U);


                // Keys and values are cloned separately, each from a default starting value.
                Factory<T>.Instance.CloneTo(kvp.Key, ref cloneKey, context);
                Factory<U>.Instance.CloneTo(kvp.Value, ref cloneVal, context);
                clone[cloneKey] = cloneVal;
            }
        }
        #endregion

        #endregion
    }
}
