/*
 * Serializes entity references by id and whole entities in two parallel forms, a Block tree and
 * direct text. A reference is sent as the integer id on the binary stream and as ~id~ in text, and
 * is read back through World.Get, with id 0 standing for null. The complete form writes the
 * template name for non-dynamic templates, the owner, the child ids and the PrefabReference
 * once-only flag. It then writes each sorted component except PrefabReference, diffed against the
 * template's component of the same type. DeserializeBlockComplete reads only components back,
 * matched by name.
 */
using System;
using System.Linq;
using System.IO;
using Seltalia.Shared;
using Seltalia.Evil;

namespace Seltalia.Server.Serialization
{
  public class EntitySerializer : SimpleSerializerBase<Entity>
  {
    public EntitySerializer()
    {
    }

    public static System.Type GetSerializerType(System.Type toSerialize)
    {
      if (toSerialize == typeof(Entity))
        return typeof(EntitySerializer);
      return null;
    }

    public override void SerializeComplete(Entity obj, BinaryWriter outStream, SerializationContext context)
    {
      // Destroyed entities are rejected by assertion, and null is sent as id 0.
      Logging.Assert(obj == null || obj.Lifetime < Entity.LifetimeEn.Destroyed, "Trying to serialize an invalid entity {0} to the client.", obj);
      Factory<int>.Instance.SerializeComplete(obj == null ? 0 : obj.Id, outStream, context);
    }

    public override void Deserialize(ref Entity inoutValue, BinaryReader inStream, SerializationContext context)
    {
      int id = 0;
      Factory<int>.Instance.Deserialize(ref id, inStream, context);
      inoutValue = World.Get(id, true);
    }

    public override Block SerializeBlock(Entity obj)
    {
      return '~' + obj.Id.ToString() + '~';
    }

    public override void SerializeBlockToStream(StreamWriter sw, string name, int refId, Entity obj, int indentation)
    {
      Block.WriteNameSimple(sw, name, refId, indentation);
      sw.Write('~');
      sw.Write(obj.Id);
      sw.WriteLine('~');
    }

    public static int ParseEntityId(string str)
    {
      // Example: "~17~" parses to 17, while anything without tildes at both ends gives 0, which
      // DeserializeBlock turns into null. Int32.Parse throws on a non-numeric body such as "~x~".
      if (!string.IsNullOrEmpty(str) && str.StartsWith("~") && str.EndsWith("~"))
        return Int32.Parse(str.Substring(1, str.Length-2));
      return 0;
    }

    public override Entity DeserializeBlock(Block block)
    {
      int entityId = ParseEntityId(block.Value);
      return (entityId == 0) ? null : World.Get(entityId, true);
    }

    public static Block SerializeBlockComplete(Entity entity, EntityTemplate template, SerializationContext context)
    {
      // The block is named with the same ~id~ form that SerializeBlock uses for references.
      Block rootBlock = Block.Empty.Named("~" + entity.Id + "~");
      if (!entity.Template.IsDynamic)
        rootBlock = rootBlock.Add("Template", entity.Template.Name);
      rootBlock = rootBlock.Add("__Owner", ((int)entity.Owner).ToString());
      rootBlock = rootBlock.Add("Childs", Factory<int[]>.Instance.SerializeBlock(entity.AllChilds.Select(e => e.Id).ToArray(), null, false, context));

      var po = entity.Cmp<Seltalia.Internal.Server.PrefabReference>();
      if (po != null)
        rootBlock = rootBlock.Add("__OnlyOnceChild", Factory<bool>.Instance.SerializeBlock(po.OnlyOnceChild, false, true, null));

      foreach (var component in entity.GetSortedComponents())
      {
        // PrefabReference is skipped here; only its OnlyOnceChild flag is written, above.
        if (component is Seltalia.Internal.Server.PrefabReference)
          continue;

        // Each component is diffed against the component of the same type in the given template.
        // With no template, fetchDefaultIfNoOriginal makes the component serializer fetch a
        // default template.
        var original = (template != null) ? (IComponentTemplate)template.Cmp(component.GetType()) : null;
        rootBlock = rootBlock.Add(component.GetComponentName(), ComponentCompleteSerializeManager.Instance.SerializeBlockComplete(component, original, context, true));
      }
      return rootBlock;
    }

    /// <summary>
    /// With sw null, all header and footer lines are skipped, but components are still walked with
    /// a null writer.
    /// </summary>
    public static void SerializeBlockToStream(StreamWriter sw, Entity entity, EntityTemplate template, SerializationContext context, bool isActive = true)
    {
      if (sw != null)
      {
        sw.WriteLine("~{0}~", entity.Id);
        sw.WriteLine('{');

        if (!entity.Template.IsDynamic)
        {
          Block.WriteSpaces(sw, 2);
          sw.WriteLine("{0} = {1}", "Template", Block.EncodeStringValue(entity.Template.Name));
        }

        Block.WriteSpaces(sw, 2);
        sw.WriteLine("{0} = {1}", "__Owner", (int)entity.Owner);
        Factory<int[]>.Instance.SerializeBlockToStream(sw, "Childs", entity.AllChilds.Select(e => e.Id).ToArray(), null, false, context, 0);

        var po = entity.Cmp<Seltalia.Internal.Server.PrefabReference>();
        // Unlike the block form, the flag is written here only when it is true.
        if (po != null && po.OnlyOnceChild)
        {
          Block.WriteSpaces(sw, 2);
          sw.WriteLine("{0} = {1}", "__OnlyOnceChild", po.OnlyOnceChild);
        }   

        // Only an inactive entity gets an IsActive line.
        if (!isActive)
          sw.WriteLine("{0} = {1}", "IsActive", isActive);
      }
      foreach (var component in entity.GetSortedComponents())
      {
        if (component is Seltalia.Internal.Server.PrefabReference)
          continue;

        var original = (template != null) ? (IComponentTemplate)template.Cmp(component.GetType()) : null;
        ComponentCompleteSerializeManager.Instance.SerializeBlockToStreamComplete(sw, component, original, context, true);
      }
      if (sw != null)
        sw.WriteLine('}');
    }

    public static void DeserializeBlockComplete(Entity entity, Block block, SerializationContext context)
    {

      // Only components already present on the entity are restored; the block never creates
      // components.
      foreach (var component in entity.GetSortedComponents())
      {
        Block blockChild = block.FindChild(component.GetComponentName());
        ComponentCompleteSerializeManager.Instance.DeserializeBlockComplete(component, blockChild, context);
      }
    }
  }
}
