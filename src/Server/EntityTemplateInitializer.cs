/*
 * Builds EntityTemplate objects from parsed Blocks. The constructor maps each component default
 * block to its type, AddBlock collects template blocks by name, and Run feeds their Include and
 * Child links into a DependencyResolver. Run then creates templates in the order the resolver
 * returns, and GetEntityTemplate only finds templates already created. Each template merges
 * component blocks from its includes first and its own block last, honouring RemovedComponent
 * entries. A second pass adds default-only entries for component types that existing entries
 * depend on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Seltalia.Shared;
using Seltalia.Util;
using System.Linq;
using Debug = System.Diagnostics.Debug;

namespace Seltalia.Server
{
	class EntityTemplateInitializationInfo
	{
		public EntityTemplate UncompletedTemplate;
		public Dictionary<Type, List<List<Block>>> Blocks = new Dictionary<Type, List<List<Block>>>();
	}
	
	class BlockByNameComparer : IEqualityComparer<Block>
	{
		/// <summary>
		/// Blocks are equal when their names match, so the resolver treats two blocks with the same
		/// name as one node.
		/// </summary>
		public bool Equals(Block x, Block y)
		{
			return x.Name == y.Name;
		}

		public int GetHashCode(Block obj)
		{
			return obj.Name.GetHashCode();
		}
	}

	public class TemplateInitializer
	{
		Dictionary<string, EntityTemplate> allByName;
		Dictionary<string, Block> Blocks = new Dictionary<string, Block>();
		Dictionary<Block,string> Filenames = new Dictionary<Block, string>(EvilGenericComparer<Block>.Default);
		DependencyResolver<Block> Resolver = new DependencyResolver<Block>(new BlockByNameComparer());
		Dictionary<Type,Block> componentDefaults = new Dictionary<Type, Block>();
		/// <summary>
		/// Names of blocks already merged into the template under construction; cleared at the
		/// start of each CreateTemplate.
		/// </summary>
		HashSet<string> mergedBlocks = new HashSet<string>();
		
		public TemplateInitializer(IEnumerable<Block> componentDefaults)
		{
			foreach (var d in componentDefaults)
			{
				// The block name must resolve to a type; Add throws if two default blocks resolve
				// to the same type.
				LoggingBase<IComponent>.Assert(d.Name != null && TypeUtils.Get(d.Name) != null, "Could not find type of component {0}", d.Name);
				this.componentDefaults.Add(TypeUtils.Get(d.Name), d);
			}
		}
		
		public virtual void AddBlock(Block block)
		{
			// A later block with the same name replaces the earlier one.
			Blocks[block.Name] = block;
		}
		
		public IEnumerable<EntityTemplate> Run()
		{
			foreach (var block in Blocks.Values)
			{
				Resolver.Add(block, 
				             from b in block.FindChildren("Include")
				             where b.IsSimple && Blocks.ContainsKey(b.Value)
				             select Blocks[b.Value]
				            );
				foreach (var subchild in block.FindChildren("Child"))
				{
					// The indexer throws KeyNotFoundException if a Child names a block that was
					// never added.
					Resolver.Add(block, Blocks[subchild.Value]);	
				}
			}
			// Created here rather than in the constructor, so each Run starts with an empty name
			// map.
			allByName = new Dictionary<string, EntityTemplate>();
			var templates = new List<EntityTemplate>();
			foreach (Block block in Resolver.All)
			{
				var template = CreateTemplate(block);
				templates.Add(template);
				// Registered right after creation, so later templates in resolver order can find
				// it as a base or child.
				allByName[template.Name] = template;
			}
			// A separate pass that runs only after every template exists.
			foreach (EntityTemplate template in templates)
			{
				ResolveDependencies(template);
			}
			return templates;
		}
		
		public IEnumerable<Pair<Type,IComponentTemplate>> GetComponentDefaultTemplates()
		{
			foreach (var pair in componentDefaults)
			{
				// No owning template: these entries carry only the default block.
				var compTemp = new EntityTemplate.IncompleteComponentTemplateInfo(pair.Key, pair.Value, null);
				yield return Pair.Create(pair.Key, (IComponentTemplate)compTemp);
			}
		}
		
		public virtual EntityTemplate CreateTemplate(Block block)
		{
			EntityTemplate template = new EntityTemplate(block.Name);
			
			var bases = new List<EntityTemplate>();
			foreach (var include in block.FindChildren("Include"))
			{
				if (include.IsSimple)
				{
					// GetEntityTemplate returns null for a name not yet in allByName.
					bases.Add(GetEntityTemplate(include.Value));
				}
			}
			var serializationContext = new SerializationContext();
			// Each read passes a fallback value: false, 0, default(OwnerEn) and true.
			bool isAbstract = Factory<bool>.Instance.DeserializeBlock(block.FindChild("Abstract"), false, serializationContext);
			int sceneEntityId = Factory<int>.Instance.DeserializeBlock(block.FindChild("SceneEntityId"), 0, serializationContext);
			OwnerEn owner = Factory<OwnerEn>.Instance.DeserializeBlock(block.FindChild("Owner"), default(OwnerEn), serializationContext);
			var isActive = Factory<bool>.Instance.DeserializeBlock(block.FindChild("IsActive"), true, serializationContext);
			template._Init(isAbstract, sceneEntityId, bases, owner, isActive);
			
			// Starts as an empty list so AddComponent and RemoveComponent find a list during
			// merging.
			template.incompleteComponentTemplates = new List<EntityTemplate.IncompleteComponentTemplateInfo>();
			
			// mergedBlocks is per template; clearing it lets a shared include merge again into the
			// next template.
			mergedBlocks.Clear();
			MergeComponentsRecursive(template, block, new HashSet<string>());
			// An empty list becomes null, the form that EntityTemplate's lookups test for.
			if (template.incompleteComponentTemplates.Count == 0)
				template.incompleteComponentTemplates = null;
			return template;
		}
		
		private EntityTemplate GetEntityTemplate(string name)
		{
			EntityTemplate template;
			if (allByName.TryGetValue(name, out template))
				return template;
			return null;
		}
		
		private void MergeComponentsRecursive(EntityTemplate template, Block block, HashSet<string> removedComponents)
		{
			// Included blocks merge first and this block merges last, so its component blocks are
			// appended later and override included ones. The removal set is shared across the
			// whole recursion. A block reached through several includes merges only once.
			if (!mergedBlocks.Add(block.Name))
				return;
			foreach (var include in block.FindChildren("Include"))
			{
				if (!include.IsSimple)
					continue;
				Block includedBlock;
				if (!Blocks.TryGetValue(include.Value, out includedBlock))
				{
					LoggingBase<IComponent>.Fail("Template {0} referenced in template {1} not found.", include.Value, block.Name);
					continue;
				}
				MergeComponentsRecursive(template, includedBlock, removedComponents); 
			}
			MergeComponents(template, block, removedComponents);
		}

		private void MergeComponents(EntityTemplate template, Block block, HashSet<string> removedComponents)
		{
			foreach (var child in block.Children)
			{
				if (child.Name == "RemovedComponent")
				{
					// Drops a component already merged from an earlier include and records its
					// name; a later block that adds the same component takes it off the set again.
					if (child.Value != null)
					{
						removedComponents.Add(child.Value);
						Type removedType;
						if (TypeManager.Instance.TryGetInterfaceType(child.Value, out removedType))
							RemoveComponent(template, removedType);
					}
					continue;
				}
				if (child.Name == "Child")
				{
					// Child entries count only in the template's own block, so children listed in
					// included blocks are not inherited.
					if (block.Name == template.Name)
					{
						EntityTemplate childTemplate = GetEntityTemplate(child.Value);
						LoggingBase<IComponent>.Assert(childTemplate != null, "Could not find Template behind child '{0}'", child.Value);
						template._AddChild(childTemplate);
					}
					continue;
				}
				// These template settings are skipped, and any other entry that names no known
				// component type is skipped below.
				if (child.Name == "Include" || child.Name == "Abstract" || child.Name == "Owner" || child.Name == "SceneTemplate")
					continue;

				Type type;
				if (!TypeManager.Instance.TryGetInterfaceType(child.Name, out type))
					continue;
				
				// Re-adding a component cancels an earlier removal of the same name.
				removedComponents.Remove(child.Name);
				AddComponent(template, child, type);
			}
		}
		
		private void ResolveDependencies(EntityTemplate template)
		{
			// Gathers the dependency types of every incomplete entry. A type without its own entry
			// then gets one holding only its default block: if a template lists only A and A
			// depends on B, B is added with B's default block.
			var dependentTypes = new HashSet<Type>();
			if (template.incompleteComponentTemplates != null)
			{
				foreach (var type in template.incompleteComponentTemplates)
				TypeManager.Instance.CollectAllDependencies(dependentTypes, type.ComponentType);
			
				foreach (var type in dependentTypes)
				{
					if (!template.incompleteComponentTemplates.Any(c => c.ComponentType == type))
					{
						LoggingBase<IComponent>.Assert(componentDefaults.ContainsKey(type), "No default values for type {0}.", type);
						// Without a default block for the type, the dictionary lookup throws.
						template.incompleteComponentTemplates.Add(new EntityTemplate.IncompleteComponentTemplateInfo(type, componentDefaults[type], template));
					}
				}
			}
		}

		private void RemoveComponent(EntityTemplate template, Type type)
		{
			if (template.incompleteComponentTemplates == null)
				return;
			
			// Removes only the first entry of that type, together with every block merged into it
			// so far.
			for (int i = 0; i < template.incompleteComponentTemplates.Count; i++)
			{
				if (template.incompleteComponentTemplates[i].ComponentType == type)
				{
					template.incompleteComponentTemplates.RemoveAt(i);
					return;
				}
			}
		}

		private void AddComponent(EntityTemplate template, Block block, Type type)
		{
			// Reuses the existing entry for the type, so blocks from includes and the own block
			// stack in merge order and the later ones take precedence.
			EntityTemplate.IncompleteComponentTemplateInfo info = null;
			if (template.incompleteComponentTemplates != null)
			{
				foreach (var c in template.incompleteComponentTemplates)
				{
					if (c.ComponentType == type)
					{
						info = c;
						break;
					}
				}
			}
			if (info == null)
			{
				if (template.incompleteComponentTemplates == null)
					template.incompleteComponentTemplates = new List<EntityTemplate.IncompleteComponentTemplateInfo>();

				LoggingBase<IComponent>.Assert(componentDefaults.ContainsKey(type), "No default values for type {0}", type);
				// A new entry starts with the type's default block at index 0, which Apply skips.
				template.incompleteComponentTemplates.Add(info = new EntityTemplate.IncompleteComponentTemplateInfo(type, componentDefaults[type], template));
			}

			info.Blocks.Add(block);
		}
	}
}
