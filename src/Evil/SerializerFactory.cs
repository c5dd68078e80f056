/*
 * Wraps one ISerializer<T> and adds the handling shared by every type: null and
 * unchanged-from-original checks, reference tracking through the context's RefAwareness, a static
 * nesting counter that throws past 350 levels, and profiling. When saving, the first occurrence of
 * an object gets a new id stamped onto its block, and every later occurrence becomes a null block
 * that carries only that id. When loading, such an id-only block is resolved to the object already
 * registered under that id. Loading runs in two phases, CreateInstanceFromBlock and then
 * DeserializeBlock, and the instance is registered between them so that nested references to it
 * can resolve. CloneTo reuses clones already recorded in the context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using Seltalia.Shared;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Seltalia.Evil
{
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1313:ParameterNamesMustBeginWithLowerCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
  [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
  internal class SerializerFactory<T> : ISerializerFactory<T>
  {
    public SerializerFactory(ISerializer<T> serializer)
    {
      this.Serializer = serializer;
    }

    public ISerializer<T> Serializer { get; private set; }

    public void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
    {
      this.Serializer.SerializeComplete(obj, outStream, context);
    }

    public void Deserialize(ref T obj, BinaryReader inStream, SerializationContext context)
    {
      this.Serializer.Deserialize(ref obj, inStream, context);
    }

    public T Deserialize(BinaryReader inStream, SerializationContext context)
    {
      return this.Serializer.Deserialize(inStream, context);
    }

    public Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
    {
      // The checks run in this order: both values null with useOriginal gives Invalid, so nothing
      // is written; a null obj gives Null; an obj equal to original with useOriginal gives
      // Invalid.
      if (obj == null && original == null)
      {
        if (useOriginal)
        {
          return Block.Invalid;
        }
      }

      if (obj == null)
      {
        return Block.Null;
      }

      if (useOriginal && EqualityComparer<T>.Default.Equals(obj, original))
      {
        return Block.Invalid;
      }

      // The counter is static and shared by every T, so each path that increments it must
      // decrement it before returning, as the early return for a known id below does.
      if (++Factory._DebugSerializeBlockCallCounter > 350)
      {
        throw new StackOverflowException("You got a stack overflow while serializing.");
      }
      
      bool useOrig = true;
      
      int refId = 0;
      
      if ( context != null )
      {
        refId = context.RefAwareness.LookupId(obj);
        
        // A non-zero id means obj was already written in this context, so a null block tagged with
        // that id stands in for it.
        if ( refId != 0 )
        {
          Factory._DebugSerializeBlockCallCounter--;
          
          return Block.Null.WithId(refId.ToString());
        }
        
        refId = context.RefAwareness.AddReference(obj);
        
        // Objects the tracker reports as required are written in full, because a false useOrig
        // forces useOriginal to false in the call below.
        useOrig = !context.RefAwareness.IsRequired(obj);
      }
      
      string profileName = typeof(T).FullName;
      
      ProfilerShared.Start(ProfilerType.SaveGame, profileName);
      Block block = this.Serializer.SerializeBlock(obj, original, useOrig ? useOriginal : false, context);
      
      if ( context != null && refId != 0 )
      {
        block = block.WithId(refId.ToString());
      }

      ProfilerShared.Stop(ProfilerType.SaveGame, profileName);

      Factory._DebugSerializeBlockCallCounter--;
      
      return block;
    }

    /// <summary>
    /// Returns true when nothing more should be written for this value; for a null obj it also
    /// writes "name = {}" at the given indentation.
    /// </summary>
    private bool CheckNullObj(StreamWriter sw, string name, T obj, T original, bool useOriginal, int indentation)
    {
      if (obj == null && original == null)
      {
        if (useOriginal)
        {
          return true;
        }
      }

      if (obj == null)
      {
        if (sw != null)
        {
          Block.WriteSpaces(sw, indentation);
          sw.WriteLine("{0} = {1}", name, "{}");
        }
        return true;
      }

      if (useOriginal && EqualityComparer<T>.Default.Equals(obj, original))
      {
        return true;
      }

      return false;
    }

    public void SerializeBlockToStream(StreamWriter sw, string name, T obj, T original, bool useOriginal, SerializationContext context, int indentation)
    {
      if (CheckNullObj(sw, name, obj, original, useOriginal, indentation))
      {
        return;
      }

      if (++Factory._DebugSerializeBlockCallCounter > 350)
      {
        throw new StackOverflowException("You got a stack overflow while serializing.");
      }

      bool useOrig = true;

      int refId = 0;

      if ( context != null )
      {
        refId = context.RefAwareness.LookupId(obj);

        // The object was already written, so only "name = #id#" is emitted, e.g. "owner = #7#",
        // indented two more spaces than the caller's level.
        if ( refId != 0 )
        {
          Factory._DebugSerializeBlockCallCounter--;
          
          if ( sw != null  )
          {
            Block.WriteSpaces(sw, indentation + 2);
            
            sw.WriteLine("{0} = #{1}#", name, refId);
          }
          
          return;
        }

        refId = context.RefAwareness.AddReference(obj);
        useOrig = !context.RefAwareness.IsRequired(obj);
      }

      // The id is passed on so the element serializer can tag what it writes.
      Serializer.SerializeBlockToStream(sw, name, refId, obj, original, useOrig ? useOriginal : false, context, indentation + 2);

      Factory._DebugSerializeBlockCallCounter--;
    }

    public T DeserializeBlock(Block block, T original, SerializationContext context)
    {
      this.DeserializeBlock(ref original, block, context);

      return original;
    }

    public void DeserializeBlock(ref T obj, Block block, SerializationContext context)
    {
      DebugUtils.Assert(Factory._DebugMustNotCallDeserialize == 0 || !RefAwareness.SupportsReferenceAwareness(typeof(T)), "Do not call any factory-Deserialize during CreateInstanceFromBlock. Look at the stack trace to find the offending serializer.");

      // An Invalid block stands for an unchanged or absent value, so obj keeps the value it
      // already had.
      if ( !block.IsValid )
      {
        return;
      }
      
      // A null block that carries an id is a back-reference to an object loaded earlier.
      if ( block.Id != null && block.IsNull )
      {
        if ( context == null )
        {
          // When there is no context, we obviously can't have a reference, so we need to clone instead.
          obj = Factory.Clone(obj, context);
          return;
        }
        else
        {
          int id;
          
          // If the id does not parse or the registered object is not a T, control falls through to
          // the null check below and obj becomes default.
          if ( Int32.TryParse(block.Id, out id ) )
          {
            object existingObject = context.RefAwareness.LookupReference(id);
            
            LoggingBase<int>.Assert(existingObject != null, "Missing Reference: {0}", id );
            
            if ( existingObject != null && existingObject is T )
            {
              obj = (T)existingObject;
              
              return;
            }
          }
        }
      }

      if ( block.IsNull )
      {
        obj = default(T);
        return;
      }

      try
      {
        // The counter marks the instance-creation phase; the assert at the top fires if a
        // ref-aware type is deserialized while it is non-zero. Past 400 nested levels the debugger
        // breaks.
        Factory._DebugMustNotCallDeserialize++;

        if ( Factory._DebugMustNotCallDeserialize > 400 )
        {
          Debugger.Break();
        }

        Serializer.CreateInstanceFromBlock(ref obj, block, context);
      }
      finally
      {
        Factory._DebugMustNotCallDeserialize--;
      }
      
      // Registering before the fields are filled lets children that refer back to this object find
      // it.
      if ( obj != null && context != null && block.Id != null && block.IsNull == false )
      {
        int id;
        
        if ( Int32.TryParse(block.Id, out id) )
        {
          context.RefAwareness.AddReference(obj, id);
        }
      }
      
      bool canReferenceExistingObject = obj != null && RefAwareness.SupportsReferenceAwareness(obj.GetType());
      object tempObobj = obj;

      this.Serializer.DeserializeBlock(ref obj, block, context);
      
      if ( context != null && block.Id != null && block.IsNull == false )
      {
        LoggingBase<int>.Assert(obj != null, "RefAware obj is null: {0}", block.Id);

        int id;
        
        if ( Int32.TryParse(block.Id, out id) )
        {
          // The object is registered again after filling, in case DeserializeBlock replaced obj.
          context.RefAwareness.AddReference(obj, id);
        }
      }

      // For ref-aware types the filling phase must keep the same instance, because other objects
      // may already hold the one registered before it.
      DebugUtils.Assert(!canReferenceExistingObject || (obj != null && object.ReferenceEquals(obj, tempObobj)),
        "{0}.DeserializeBlock must not change ref-aware object. If the object is not ref-aware, update RefAwareness.SupportsReferenceAwareness (e.g. by adding a [NoAliasing] to your class",
        tempObobj == null ? String.Empty : tempObobj.GetType().Name);
    }

    public void CloneTo(T original, ref T clone, SerializationContext context)
    {
      // A fresh context is created when none is passed, so objects shared within one clone call
      // still map to shared clones.
      if (context == null)
      {
        context = new SerializationContext();
      }

      if (++Factory._DebugCloneToCallCounter > 350)
      {
        throw new StackOverflowException("You got a stack overflow while deserializing.");
      }

      if (original == null)
      {
        clone = default(T);
      }
      else
      {
        object existing = null;        
        // An original that was already cloned in this context yields the same clone, which keeps
        // shared references shared and stops cycles.
        if (context.RefAwareness.TryGetCloneReference(original, out existing))
        {
          clone = (T)existing;
        }
        else
        {
          CloneByAssignmentChecker checker = new CloneByAssignmentChecker();
          // Types the checker accepts are shared between original and clone rather than copied.
          if (checker.Check(original.GetType()))
          {
            clone = original;
          }
          else
          {
            Serializer.CloneTo(original, ref clone, context);
            if (context != null)
            {
              context.RefAwareness.AddCloneReference(original, clone);
            }
          }          
        }
      }

      Factory._DebugCloneToCallCounter--;
    }
  }
}
