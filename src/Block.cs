/*
 * Block is a tree node that can hold a simple string value, a list of named child blocks, nothing
 * at all (null), zero children (empty), or an invalid marker. Because it is a struct, every
 * modifier copies the value and returns the changed copy. Text output comes in two matching forms:
 * ToString builds a string and WriteString streams to a StreamWriter. Both quote names and values
 * that contain delimiters, escape embedded quotes, and print ids as #id#. Parsing is handed to
 * BlockParser. BlockBuilder offers a mutable copy of a tree that ToBlock turns back into blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using Seltalia.Shared;
using Seltalia.Evil;

/// <summary>
/// Copies made by Named, WithId and NeverSimple share the same _children array. Only Add and
/// RemoveWhere give the copy a new array.
/// </summary>
public struct Block : IEquatable<Block> {
    /// <summary>
    /// Mutable mirror of a block tree. The constructor copies children recursively into builders
    /// and ToBlock rebuilds them. A null Children list stays null, so a null block round-trips as
    /// null rather than as empty.
    /// </summary>
    public class BlockBuilder
    {
        public List<Block.BlockBuilder> Children;
        private string id;
        private string name;
        private string value;
        private bool invalid;
        private bool neverSimple;

        public BlockBuilder(Block block)
        {
            this.id = block.Id;
            this.name = block.Name;
            this.value = block.Value;
            this.invalid = block._invalid;
            this.neverSimple = block.neverSimple;
            this.Children = block._children == null ? null : (from c in block._children select new Block.BlockBuilder(c)).ToList<Block.BlockBuilder>();
        }

        public Block ToBlock()
        {
            return new Block()
            {  
                Id = this.id,  
                Name = this.name,  
                Value = this.value,  
                _invalid = this.invalid,  
                neverSimple = this.neverSimple,  
                _children = (this.Children == null ? null : (from c in this.Children select c.ToBlock()).ToArray<Block>())
            };
        }

        /// <summary>
        /// Overwrites the given builder's own name, so a builder added twice under different names
        /// ends up with the last name. The Children list is created on first use.
        /// </summary>
        public Block.BlockBuilder Add(string name, Block.BlockBuilder block)
        {
            if (this.Children == null)
            {
                this.Children = new List<Block.BlockBuilder>();
            }
            block.name = name;
            this.Children.Add(block);
            return this;
        }

        public Block.BlockBuilder WithId(string id)
        {
            this.id = id;
            return this;
        }
    }

    private bool _invalid;
    private Block[] _children;
    private static char[] spaces;
    private bool neverSimple;
    /// <summary>
    /// Empty and Null differ only in the array: Empty has a zero-length array and Null has none.
    /// Invalid sets only the flag.
    /// </summary>
    private static Block _EMPTY = new Block()
    {
        _children = new Block[0]
    };
    private static Block _NULL = default(Block);
    private static Block _INVALID = new Block()
    {
        _invalid = true
    };

    /// <summary>
    /// The block Factory&lt;T&gt; writes for obj on its own.
    /// </summary>
    public static Block SerializeBlock<T>(T obj)
    {
        return Factory<T>.Instance.SerializeBlock(obj);
    }

    public static Block Simple(string simpleValue)
    {
        return new Block()
        {
            Value = simpleValue
        };
    }

    public static Block Empty
    {
        get
        {
            return _EMPTY;
        }
    }

    public static Block Null
    {
        get
        {
            return _NULL;
        }
    }

    public static Block Invalid
    {
        get
        {
            return _INVALID;
        }
    }

    [DebuggerNonUserCode]
    [DebuggerStepThrough]
    public static Block Parse(string content, bool topLevel = false)
    {
        return Block.Parse(new MemoryStream(Encoding.UTF8.GetBytes(content)), topLevel);
    }

    [DebuggerStepThrough]
    [DebuggerNonUserCode]
    public static Block Parse(Stream content, bool topLevel)
    {
        // With topLevel false a single block is parsed. With topLevel true the content goes to
        // ParseTopLevel with -1.
        BlockParser evilParser = new BlockParser(new StreamReader(content));
        if (!topLevel)
          return evilParser.Parse();
        return evilParser.ParseTopLevel(-1);
    }

    public bool IsEmpty
    {
      get
      {
        // A block that is valid with no value and a zero-length child array. Block.Empty passes
        // this check, but default(Block) fails it because its array is null.
        return this.IsValid && this.Value == null && (this._children != null && this._children.Length == 0);
      }
    }

    public bool IsNull
    {
      get
      {
        return this.IsValid && this.Value == null && this._children == null;
      }
    }

    public bool IsNullOrEmpty
    {
        get
        {
            return this.IsNull || this.IsEmpty;
        }
    }

    public bool IsValid
    {
        get
        {
            return !this._invalid;
        }
    }

    /// <summary>
    /// Any id makes a block complex. An invalid block, a null block and an empty block all count as
    /// simple, and so does any block with a value. Only a block with at least one child is complex.
    /// </summary>
    public bool IsSimple
    {
        get
        {
            if (!string.IsNullOrEmpty(this.Id))
                return false;
            if (!this.IsValid)
                return true;
            if (this._children != null)
                return this._children.Length == 0;
            return true;
        }
    }

    public string Value { get; private set; }

    public string Name { get; private set; }

    public string Id { get; private set; }

    /// <summary>
    /// Picks one of five forms. An invalid block gives "". A value gives the id plus the encoded
    /// value. A null block, or an empty block at top level that is not neverSimple, gives the id
    /// alone with its trailing space cut off. An empty block that is not neverSimple gives "{}".
    /// Anything else gives a braced list of children. Top level leaves out the braces and the
    /// two-space child indent.
    /// </summary>
    public string ToString(int indentation, bool topLevel)
    {
      if (!this.IsValid)
        return string.Empty;
      string id = !string.IsNullOrEmpty(this.Id) ? "#" + this.Id + "# " : string.Empty;
      if (this.Value != null)
        return id + Block.EncodeStringValue(this.Value);
      if (this._children == null || topLevel && this._children.Length == 0 && !this.neverSimple)
        return !(id != string.Empty) ? string.Empty : id.Substring(0, id.Length - 1);
      if (!this.neverSimple && this._children.Length == 0)
        return id + "{}";
      // Starts from 128 spaces and either cuts that down or pads it one space at a time. For
      // example, indentation 4 gives four spaces and 130 gives 130.
      string indent = new string(' ', 128);
      if (indentation <= indent.Length)
      {
        indent = indent.Substring(0, indentation);
      }
      else
      {
        for (int i = indent.Length; i < indentation; ++i)
          indent += " ";
      }
      StringBuilder builder = new StringBuilder(id);
      builder.Append(indent);
      if (!topLevel)
        builder.Append("{\n");
      foreach (Block block in this.Children)
      {
        builder.Append(indent);
        if (!topLevel)
          builder.Append("  ");
        bool quoteName = false;
        // Names are quoted if they contain a space or any delimiter. Unlike values, a space inside
        // a name forces quotes, while a leading # does not.
        string nameDelimiters = " \r\n\t={}\"";
        for (int index = 0; index < nameDelimiters.Length; ++index)
        {
          char ch = nameDelimiters[index];
          if (block.Name != null && block.Name.IndexOf(ch) != -1)
          {
            quoteName = true;
            break;
          }
        }
        if (quoteName)
          builder.Append('"').Append(block.Name.Replace("\"", "\\\"")).Append('"');
        else
          builder.Append(block.Name);
        // Children with a value, null children and empty children are written inline as "name =
        // ...". Other children get their id after the name and their body on the following lines.
        // The id is cleared on the body so it is not printed twice, and the indent grows by 2 per
        // nested level, except for children directly under the top level.
        if (!block.neverSimple && (block.Value != null || block.IsNullOrEmpty || (block.IsEmpty && block.Id != null)))
        {
          builder.Append(" = ").Append(block.ToString());
        }
        else
        {
          if (block.Id != null)
            builder.Append(" #").Append(block.Id).Append("#");
          builder.Append("\n");
          builder.Append(block.WithId(null).ToString(indentation + (!topLevel ? 2 : 0), false));
        }
        builder.Append("\n");
      }
      builder.Append(indent);
      if (!topLevel)
        builder.Append("}");
      return builder.ToString();
    }

    /// <summary>
    /// Values are quoted when they are empty, start with # or a space, end with a space, or contain
    /// CR, LF, tab, =, a brace or a quote. A space inside the value alone does not cause quoting,
    /// so "a b" stays bare while " a" becomes "\" a\"".
    /// </summary>
    public static string EncodeStringValue(string Value)
    {
      if (Value == string.Empty)
        return "\"\"";
      bool quote = Value.StartsWith("#") || Value.StartsWith(" ") || Value.EndsWith(" ");
      if (!quote)
      {
        string delimiters = "\r\n\t={}\"";
        for (int index = 0; index < delimiters.Length; ++index)
        {
          char ch = delimiters[index];
          if (Value.IndexOf(ch) != -1)
          {
            quote = true;
            break;
          }
        }
      }
      if (quote)
        return "\"" + Value.Replace("\"", "\\\"") + "\"";
      return Value;
    }

    public override string ToString()
    {
      return this.ToString(0, false);
    }

    public string ToNamedString()
    {
      if (string.IsNullOrEmpty(this.Name))
        return this.ToString();
      // Wraps this block as the single child of an empty block under its own name. Written at top
      // level, that gives "Name = value" or the name followed by its body.
      return Block.Empty.Add(this.Name, this).ToTopLevelString();
    }

    public string ToTopLevelString()
    {
      return this.ToString(0, true);
    }

    /// <summary>
    /// Fills a shared 128-space buffer on first use, then writes full chunks followed by the
    /// remainder. For example, 300 is written as 128, 128 and 44, and zero or a negative count
    /// writes nothing.
    /// </summary>
    public static void WriteSpaces(StreamWriter sw, int count)
    {
      if (Block.spaces == null)
      {
        Block.spaces = new char[128];
        for (int index = 0; index < Block.spaces.Length; ++index)
          Block.spaces[index] = ' ';
      }
      while (count > Block.spaces.Length)
      {
        sw.Write(Block.spaces, 0, Block.spaces.Length);
        count -= Block.spaces.Length;
      }
      if (count <= 0)
        return;
      sw.Write(Block.spaces, 0, count);
    }

    /// <summary>
    /// A refId of 0 means no id is written. For example, name "a" with refId 3 writes "a = #3# {}".
    /// </summary>
    public static void WriteEmpty(StreamWriter sw, string name, int refId, int indentation)
    {
        Block.WriteSpaces(sw, indentation);
        if (refId != 0)
          sw.WriteLine("{0} = #{1}# {2}", name, refId, "{}");
        else
          sw.WriteLine("{0} = {1}", name, "{}");
    }

        public static void WriteNameSimple(StreamWriter sw, string name, int refId, int indentation)
        {
      Block.WriteSpaces(sw, indentation);
      if (refId != 0)
        sw.Write("{0} = #{1}# ", name, refId);
      else
        sw.Write("{0} = ", name);
        }

        public static void WriteNameComplex(StreamWriter sw, string name, int refId, int indentation)
        {
      Block.WriteSpaces(sw, indentation);
      if (refId != 0)
        sw.WriteLine("{0} #{1}#", name, refId);
      else
        sw.WriteLine(name);
        }

        /// <summary>
        /// Uses the same rule as EncodeStringValue, except that an empty string returns false here.
        /// </summary>
        public static bool IsSpecialValueString(string str)
        {
      if (str.StartsWith("#") || str.StartsWith(" ") || str.EndsWith(" "))
        return true;
      string delimiters = "\r\n\t={}\"";
      for (int index = 0; index < delimiters.Length; ++index)
      {
        char ch = delimiters[index];
        if (str.IndexOf(ch) != -1)
          return true;
      }
      return false;
        }

        public static void WriteSimple(StreamWriter sw, string name, int refId, string str, int indentation)
        {
      Block.WriteNameSimple(sw, name, refId, indentation);
      if (Block.IsSpecialValueString(str))
        Block.WriteSpecialSring(sw, str);
      else
        sw.Write(str);
      sw.WriteLine();
        }

        /// <summary>
        /// Writes nothing for an invalid block. An empty block goes through WriteEmpty. Other
        /// blocks write the header with refId, then the body through WriteString with forceIdNull
        /// false, then a newline.
        /// </summary>
        public void WriteThisBlock(StreamWriter sw, string name, int refId, int indentation)
        {
      if (!this.IsValid)
        return;
      if (this.IsEmpty)
      {
        Block.WriteEmpty(sw, name, refId, indentation);
      }
      else
      {
        if (this.IsSimple)
        {
          Block.WriteNameSimple(sw, name, refId, indentation);
          this.WriteString(sw, indentation, false, false);
        }
        else
        {
          Block.WriteNameComplex(sw, name, refId, indentation);
          this.WriteString(sw, indentation, false, false);
        }
        sw.WriteLine();
      }
        }

        public static void WriteSpecialSring(StreamWriter sw, string str)
        {
      sw.Write('"');
      foreach (char ch in str)
      {
        if (ch == '"')
          sw.Write('\\');
        sw.Write(ch);
      }
      sw.Write('"');
        }

        /// <summary>
        /// With noTrailingSpace set, the id is written as "#id#" with no space after it. That form
        /// is used when nothing follows the id.
        /// </summary>
        private void WriteIdPrefix(StreamWriter sw, bool forceIdNull, bool noTrailingSpace = false)
        {
      if (forceIdNull || string.IsNullOrEmpty(this.Id))
        return;
      sw.Write('#');
      sw.Write(this.Id);
      sw.Write('#');
      if (noTrailingSpace)
        return;
      sw.Write(' ');
        }

        /// <summary>
        /// Streaming counterpart of ToString(int, bool), using the same five forms and quoting
        /// rules. forceIdNull stops this block's own id from being written. Complex children are
        /// written that way because their id has already gone after their name.
        /// </summary>
        public void WriteString(StreamWriter sw, int indentation = 0, bool topLevel = false, bool forceIdNull = false)
        {
      if (!this.IsValid)
        return;
      if (this.Value != null)
      {
        if (this.Value == string.Empty)
        {
          this.WriteIdPrefix(sw, forceIdNull, false);
          sw.Write("\"\"");
        }
        else if (Block.IsSpecialValueString(this.Value))
        {
          this.WriteIdPrefix(sw, forceIdNull, false);
          Block.WriteSpecialSring(sw, this.Value);
        }
        else
        {
          this.WriteIdPrefix(sw, forceIdNull, false);
          sw.Write(this.Value);
        }
      }
      else if (this._children == null || topLevel && this._children.Length == 0 && !this.neverSimple)
      {
        this.WriteIdPrefix(sw, forceIdNull, true);
      }
      else
      {
        if (!this.neverSimple && this._children.Length == 0)
        {
          this.WriteIdPrefix(sw, forceIdNull, false);
          sw.Write("{}");
        }
        else
        {
          this.WriteIdPrefix(sw, forceIdNull, false);
          Block.WriteSpaces(sw, indentation);
          if (!topLevel)
            sw.WriteLine('{');
          foreach (Block block in this.Children)
          {
            Block.WriteSpaces(sw, indentation);
            if (!topLevel)
              sw.Write("  ");
            bool quoteName = false;
            string nameDelimiters = " \r\n\t={}\"";
            for (int index = 0; index < nameDelimiters.Length; ++index)
            {
              char ch = nameDelimiters[index];
              if (block.Name != null && block.Name.IndexOf(ch) != -1)
              {
                quoteName = true;
                break;
              }
            }
            if (quoteName)
              Block.WriteSpecialSring(sw, block.Name);
            else
              sw.Write(block.Name);
            // A set forceIdNull also stops an empty child with an id from being inlined. That
            // child then takes the complex path.
            if (!block.neverSimple && (block.Value != null || block.IsNullOrEmpty || (block.IsEmpty && !forceIdNull && block.Id != null)))
            {
              sw.Write(" = ");
              block.WriteString(sw, 0, false, false);
            }
            else
            {
              if (block.Id != null)
              {
                sw.Write(" #");
                sw.Write(block.Id);
                sw.Write("#");
              }
              sw.WriteLine();
              // Passes forceIdNull true so the id written after the name is not repeated before
              // the body.
              block.WriteString(sw, indentation + (!topLevel ? 2 : 0), false, true);
            }
            sw.WriteLine();
          }
          Block.WriteSpaces(sw, indentation);
          if (!topLevel)
            sw.Write("}");
        }
      }
        }

        /// <summary>
        /// A block without a name writes only its body. With a name, the possibly quoted name goes
        /// on its own line and the body follows. intendent adds two spaces before the name and an
        /// indentation of 2 to the body.
        /// </summary>
        public void WriteNamedString(StreamWriter sw, bool intendent = false)
        {
      if (string.IsNullOrEmpty(this.Name))
      {
        this.WriteString(sw, !intendent ? 0 : 2, false, false);
      }
      else
      {
        if (intendent)
          sw.Write("  ");
        bool quoteName = false;
        string nameDelimiters = " \r\n\t={}\"";
        for (int index = 0; index < nameDelimiters.Length; ++index)
        {
          char ch = nameDelimiters[index];
          if (this.Name != null && this.Name.IndexOf(ch) != -1)
          {
            quoteName = true;
            break;
          }
        }
        if (quoteName)
          Block.WriteSpecialSring(sw, this.Name);
        else
          sw.Write(this.Name);
        sw.WriteLine();
        this.WriteString(sw, !intendent ? 0 : 2, false, false);
        sw.WriteLine();
      }
        }

    public IEnumerable<Block> Children
    {
      get
      {
        return this._children ?? EvilEnumerable.Empty<Block>();
      }
    }

    /// <summary>
    /// Returns the first child whose name matches exactly using ==. Returns Invalid when there is
    /// no match or no child array, so callers test IsValid.
    /// </summary>
    public Block FindChild(string name)
    {
      if (this._children != null )
      {
        foreach (Block child in this._children)
        {
          if (child.Name == name)
            return child;
        }
      }
      return Block.Invalid;
    }

    /// <summary>
    /// Lazy iterator that yields every matching child in order. A block without a child array
    /// yields nothing.
    /// </summary>
    public IEnumerable<Block> FindChildren(string name)
    {
      if (this._children != null)
      {
        foreach (Block child in this._children)
        {
          if (child.Name == name)
          {
            yield return child;
          }
        }
      }    
    }

    public Block Named(string newName)
    {
      Block block = this;
      block.Name = newName;
      return block;
    }

    public Block WithId(string id)
    {
      Block block = this;
      block.Id = id;
      return block;
    }

    public Block NeverSimple()
    {
      Block block = this;
      block.neverSimple = true;
      return block;
    }

    /// <summary>
    /// Asserts that this block holds no value. If either block is invalid, this block is returned
    /// unchanged. Otherwise the child array is copied into one a slot longer, and the child is
    /// renamed on the way in. Adding to a null block therefore gives a one-child block; for
    /// example, Empty.Add("x", "1") holds x = 1.
    /// </summary>
    public Block Add(string name, Block bd)
    {
      DebugUtils.Assert(this.Value == null, "Cannot add a child to a simple block");
      if (!bd.IsValid || !this.IsValid)
        return this;
      Block[] children = new Block[this._children == null ? 1 : this._children.Length + 1];
      if (this._children != null)
        Array.Copy(this._children, children, this._children.Length);
      children[children.Length - 1] = bd.Named(name);
      Block block = this;
      block._children = children;
      return block;
    }

    public Block Add(Block bd)
    {
      return this.Add(bd.Name, bd);
    }

    public Block Remove(string childName)
    {
      return this.RemoveWhere(c => c.Name == childName);
    }

    /// <summary>
    /// Returns this block as it is when nothing matches, so no new array is built. Matching
    /// children have the predicate run twice, once by Any and once by Where.
    /// </summary>
    public Block RemoveWhere(Func<Block, bool> removeThese)
    {
      if (!this.IsValid || this._children == null || !this._children.Any<Block>(removeThese))
        return this;
      Block[] children = this._children.Where<Block>(c => !removeThese(c)).ToArray<Block>();
      Block block = this;
      block._children = children;
      return block;
    }

    /// <summary>
    /// Checks run in a fixed order. Validity is checked first. Then, if either block has an id,
    /// only the ids are compared and the content is ignored. After that come nullness, then the
    /// value, then emptiness. Last, the children are compared position by position, by name and
    /// recursively. The names of the two blocks being compared are never checked.
    /// </summary>
    public bool Equals(Block bd)
    {
      if (!this.IsValid || !bd.IsValid)
        return this.IsValid == bd.IsValid;
      if (!string.IsNullOrEmpty(this.Id) || !string.IsNullOrEmpty(bd.Id))
        return string.Equals(this.Id, bd.Id);
      if (this.IsNull || bd.IsNull)
        return this.IsNull == bd.IsNull;
      if (this.Value != null || bd.Value != null)
        return this.Value == bd.Value;
      bool thisEmpty = this._children == null || this._children.Length == 0;
      bool otherEmpty = bd._children == null || bd._children.Length == 0;
      if (thisEmpty || otherEmpty)
        return thisEmpty == otherEmpty;
      if (this._children.Length != bd._children.Length)
        return false;
      for (int index = 0; index < this._children.Length; ++index)
      {
        if (!string.Equals(this._children[index].Name, bd._children[index].Name) || !this._children[index].Equals(bd._children[index]))
          return false;
      }
      return true;
    }

    public override bool Equals(object obj)
    {
      if (obj is Block)
        return this.Equals((Block) obj);
      return base.Equals(obj);
    }

    /// <summary>
    /// Follows the same order as Equals. An invalid block hashes to 0, an id or value hashes as
    /// that string, and a null block hashes to 0.
    /// </summary>
    public override int GetHashCode()
    {
      if (!this.IsValid)
        return 0;
      if (!string.IsNullOrEmpty(this.Id))
        return this.Id.GetHashCode();
      if (this.Value != null)
        return this.Value.GetHashCode();
      if (this._children == null)
        return 0;
      int hash = 23 * this._children.Length;
      foreach (Block block in this._children)
        hash = 16127 * block.GetHashCode();
      return hash;
    }

    /// <summary>
    /// A null string gives a block with neither value nor children, which then reports IsNull.
    /// </summary>
    public static implicit operator Block(string value)
    {
      return Block.Simple(value);
    }

    /// <summary>
    /// Both operators hand off to Equals(Block), so blocks compare by content rather than by
    /// identity.
    /// </summary>
    public static bool operator ==(Block b1, Block b2)
    {
      return b1.Equals(b2);
    }

    public static bool operator !=(Block b1, Block b2)
    {
      return !b1.Equals(b2);
    }
}
