/*
 * Serializes entity templates by name and resolves names back through
 * EntityFactory.GetEntityTemplate, on the binary stream and in blocks. Every write path asserts
 * that the template is not dynamic.
 */
using System.IO;
using Seltalia.Evil;

namespace Seltalia.Server.Serialization
{
  internal class EntityTemplateSerializer : SimpleSerializerBase<EntityTemplate>
  {
    public EntityTemplateSerializer()
    {
    }

    public static System.Type GetSerializerType(System.Type toSerialize)
    {
      if (toSerialize == typeof(EntityTemplate))
        return typeof(EntityTemplateSerializer);
      return null;
    }

    public override void SerializeComplete(EntityTemplate obj, BinaryWriter outStream, SerializationContext context)
    {
      Logging.Assert(obj == null || !obj.IsDynamic, "Cannot serialize dynamic entity template (ever).");
      // Null is written as a null string, and on read that name is passed to GetEntityTemplate as
      // it is.
      Factory<string>.Instance.SerializeComplete(obj == null ? null : obj.Name, outStream, context);
    }

    public override void Deserialize(ref EntityTemplate inoutValue, BinaryReader inStream, SerializationContext context)
    {
      string name = null;
      Factory<string>.Instance.Deserialize(ref name, inStream, context);
      inoutValue = EntityFactory.Instance.GetEntityTemplate(name);
    }

    public override Block SerializeBlock(EntityTemplate obj)
    {
      Logging.Assert(obj == null || !obj.IsDynamic, "Cannot serialize dynamic entity template (yet).");
      return obj.Name;
    }
    
    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, EntityTemplate obj, int indentation)
    {
      Logging.Assert(obj == null || !obj.IsDynamic, "Cannot serialize dynamic entity template (yet).");
      // The block form is a simple value holding the template name, the same value
      // DeserializeBlock looks up.
      Block.WriteSimple(sw, name, refId, obj.Name, indentation);
    }

    public override EntityTemplate DeserializeBlock(Block block)
    {
      // A block with no value gives null without any template lookup.
      if (block.Value == null)
        return null;
      return EntityFactory.Instance.GetEntityTemplate(block.Value);
    }
  }  
}
