/*
 * Serializes references to components and the full persistent state of components. A component
 * reference is written as its owning entity, both on the binary stream and in blocks, and is read
 * back by taking a component of the wanted type from that entity; cloning only copies the
 * reference. The complete-state methods walk the persistable members of T, compare each to a
 * template default, and write or read the members through the Factory serializers.
 * GetSerializerType supplies the generic serializer for any IComponent type and returns null for
 * anything else.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Seltalia.Shared;
using Seltalia.Evil;

namespace Seltalia.Server.Serialization
{
  public static class ComponentSerializer
  {
    public static System.Type GetSerializerType(System.Type toSerialize)
    {
      if (typeof(IComponent).IsAssignableFrom(toSerialize))
        return typeof(ComponentSerializer<>).MakeGenericType(new System.Type[] {toSerialize});
      return null;
    }
  }

  internal class ComponentSerializer<T> : BaseSerializer<T>, IComponentCompleteSerializer where T : IComponent
  {
    private List<MemberInfo> persistenceMembers;

    public ComponentSerializer()
    {
    }

    public override void SerializeComplete(T obj, BinaryWriter outStream, SerializationContext context)
    {
      Factory<Entity>.Instance.SerializeComplete(obj == null ? null : obj.Entity, outStream, context);
    }

    public override void Deserialize(ref T inoutValue, BinaryReader inStream, SerializationContext context)
    {
      Entity entity = null;
      Factory<Entity>.Instance.Deserialize(ref entity, inStream, context);
      // A missing entity gives default(T). An entity that lacks a T component also gives default,
      // and a network warning is logged.
      inoutValue = entity == null ? default(T) : entity.Cmp<T>();
      if (entity != null && inoutValue == null)
        Logging.NetworkWarn(entity, "Cannot find ServerComponent {0} in Entity: {1} (talk to tobias if we want to allow that)", typeof(T).Name, entity);
    }

    public override Block SerializeBlock(T obj, T original, bool useOriginal, SerializationContext context)
    {
      var entityBlock = Factory<Entity>.Instance.SerializeBlock(obj.Entity, original == null ? null : original.Entity, useOriginal, context);
      // When the entity block has no Entity child, the component can often be written in a shorter
      // form: the entity block alone, or a simple value with the component name appended.
      var entityChild = entityBlock.FindChild(typeof(Entity).Name);
      if (!entityChild.IsValid)
      {
        // If we are serializing the default instance and we are trying to serialize EXACTLY the base Component then it means we are serializing the
        // default instance, if so, just return the entity block, it means that when we find a block instance of that type, we should exact
        // the entity and assign the
        if (original == null && obj.GetType() == typeof(T))
          return entityBlock;
        if (original != null && original.GetType() == obj.GetType())
          return entityBlock;
        // For example, an entity written as ~42~ with a component named Health becomes the simple
        // value ~42~.Health, which CreateInstanceFromBlock splits at the first dot.
        if (entityBlock.IsSimple)
          return entityBlock.Value + "." + obj.GetComponentName();
      }
      // Otherwise the block holds the entity and the concrete class as separate children. The
      // class is diffed against the original's type, or against T when there is no original.
      var block = Block.Empty;
      block = block.Add(typeof(Entity).Name, entityBlock);
      block = block.Add("Class", Factory<System.Type>.Instance.SerializeBlock(obj.GetType(), original == null ? typeof(T) : original.GetType(), useOriginal, context));
      return block;
    }
    
    public override void CreateInstanceFromBlock(ref T obj, Block block, SerializationContext context)
    {
      // Mirrors SerializeBlock: without an Entity child, the block is either a plain entity value
      // or an entity value followed by a dot and a component name.
      var entityBlock = block.FindChild(typeof(Entity).Name);
      if (!entityBlock.IsValid)
      {
        Entity entity = obj == null ? null : obj.Entity;
        if (block.Value != null)
        {
          // Only the first dot splits the value, so the rest, dots included, must equal a
          // component name of type T on the entity.
          int dot = block.Value.IndexOf('.');
          if (dot == -1)
          {
            Factory<Entity>.Instance.DeserializeBlock(ref entity, block, context);
          }
          else
          {
            Factory<Entity>.Instance.DeserializeBlock(ref entity, Block.Simple(block.Value.Substring(0, dot)), context);
            if (entity == null)
              return;
            string suffix = block.Value.Substring(dot+1);
            // If no component of type T matches the suffix, control falls through to
            // entity.Cmp<T>() below.
            foreach(var cmp in entity.CmpList<T>())
              if (cmp.GetComponentName() == suffix)
              {
                obj = cmp;
                return;
              }
          }
        }else
          Factory<Entity>.Instance.DeserializeBlock(ref entity, block, context);
        if (entity != null)
          obj = entity.Cmp<T>();
      }
      else
      {
        // Structured form: the concrete class is read first, then the entity, and the component of
        // that class is taken from the entity.
        System.Type type = obj == null ? null : obj.GetType();
        Factory<System.Type>.Instance.DeserializeBlock(ref type, block.FindChild("Class"), context);
        Entity entity = obj == null ? null : obj.Entity;
        Factory<Entity>.Instance.DeserializeBlock(ref entity, entityBlock, context);
        if (entity != null)
          obj = (T)entity.Cmp(type);
      }
    }

    public override void DeserializeBlock(ref T obj, Block block, SerializationContext context)
    {
    }

    public override void CloneTo(T original, ref T clone, SerializationContext context)
    {
      // we never have to clone components, as they are only supposed to be referenced
      // by other serializers
      clone = original;
    }

    /// <summary>
    /// Builds the member list once per T and warns when a name appears both in a class and in one
    /// of its base classes.
    /// </summary>
    private void InitPersistenceMembers()
    {
      var pm = persistenceMembers;
      if (pm != null)
        return;
      pm = new List<MemberInfo>();
      var members = typeof(T).GetPersistableMembers();
      foreach (var m in members)
      {
        string propName = m.GetPropertyName();
        foreach (var m2 in pm)
        {
          if (propName == m2.Name && m.DeclaringType.FullName != m2.DeclaringType.FullName)
            Logging.Warn("{0} declared in class {1} and in one of it's baseclasses. Both fields will get updates simultanously.", propName, m.DeclaringType.FullName);
        }
        pm.Add(m);
      }
      // The barrier makes the fully built list visible before the field is published, so a
      // concurrent reader sees either null or a complete list. Two racing callers may both build
      // it, and the last write wins.
      Thread.MemoryBarrier();
      persistenceMembers = pm;
    }

    /// <summary>
    /// Components implementing IPersistableComponentHelper serialize themselves. For all others,
    /// each persistable member is diffed against the template default, or against the member type's
    /// default when there is no template.
    /// </summary>
    public Block SerializeBlockComplete(IComponent obj, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal)
    {
      InitPersistenceMembers();
      if (obj is IPersistableComponentHelper)
        return ((IPersistableComponentHelper)obj).SerializeBlock(obj, original, context, fetchDefaultIfNoOriginal);
      // With fetchDefaultIfNoOriginal set, the component's default template from EntityFactory is
      // used in place of a missing original.
      if (original == null && fetchDefaultIfNoOriginal)
        original = ((EntityFactory)EntityFactory.Instance).GetComponetDefaultTemplate(obj.GetType());
      Block rootBlock = Block.Empty.NeverSimple();
      foreach (var member in persistenceMembers)
      {
        object defaultValue = original != null ? original.GetDefaultValue(member.GetPropertyName()) : member.GetMemberType().GetDefaultValue();
        object chk = member.GetValue(obj);
        rootBlock = rootBlock.Add(member.GetPropertyName(), Factory.Instance(member.GetMemberType()).SerializeBlock(chk, defaultValue, true, context));
      }
      // With an explicit template and no differing members the result is Block.Invalid. When
      // fetchDefaultIfNoOriginal is set, an empty block is returned instead.
      if (rootBlock.IsEmpty && original != null && !fetchDefaultIfNoOriginal)
        return Block.Invalid;
      return rootBlock;
    }

    public void SerializeBlockToStreamComplete(StreamWriter sw, IComponent obj, IComponentTemplate original, SerializationContext context, bool fetchDefaultIfNoOriginal)
    {
      InitPersistenceMembers();
      if (obj is IPersistableComponentHelper)
      {
        ((IPersistableComponentHelper)obj).SerializeBlockToStreamComplete(sw, obj, original, context, fetchDefaultIfNoOriginal);
        return;
      }
      if (original == null && fetchDefaultIfNoOriginal)
        original = ((EntityFactory)EntityFactory.Instance).GetComponetDefaultTemplate(obj.GetType());
      // Stream positions are recorded so an empty body can be rolled back. With sw null, the
      // header and footer are skipped but the members are still passed a null writer.
      long preStreamPos = 0, postStreamPos = 0;
      if (sw != null)
      {
        preStreamPos = sw.BaseStream.Position;
        Block.WriteSpaces(sw, 2);
        sw.WriteLine(obj.GetComponentName());
        Block.WriteSpaces(sw, 2);
        sw.WriteLine('{');
        postStreamPos = sw.BaseStream.Position;
      }
      foreach (var member in persistenceMembers)
      {
        object defaultValue = original != null ? original.GetDefaultValue(member.GetPropertyName()) : member.GetMemberType().GetDefaultValue();
        object chk = member.GetValue(obj);
        Factory.Instance(member.GetMemberType()).SerializeBlockToStream(sw, member.GetPropertyName(), chk, defaultValue, true, context, 2);
      }
      if (sw != null)
      {
        // If nothing was written after the opening brace, no member differed; the position is
        // rewound to before the header, which parallels the Block.Invalid case above.
        if (sw.BaseStream.Position == postStreamPos && original != null && !fetchDefaultIfNoOriginal)
          sw.BaseStream.Position = preStreamPos;
        else
        {
          Block.WriteSpaces(sw, 2);
          sw.WriteLine('}');
        }
      }
    }

    public void DeserializeBlockComplete(IComponent component, Block block, SerializationContext context)
    {
      InitPersistenceMembers();
      if (component is IPersistableComponentHelper)
      {
        ((IPersistableComponentHelper)component).DeserializeBlock(component, component.GetTemplate(), block, context);
        return;
      }
      object boxedObject = (T)component;
      foreach (var member in persistenceMembers)
      {
        // Members absent from the block keep their current value. Members that are present are
        // deserialized with the current value passed in as the base.
        Block blockValue = block.FindChild(member.GetPropertyName());
        if (!blockValue.IsValid)
          continue;
        object value = member.GetValue(component);
        object newValue = Factory.Instance(member.GetMemberType()).DeserializeBlock(blockValue, value, context);
        member.SetValue(boxedObject, newValue);
      }
      component = (T)boxedObject;
    }
  }
}
