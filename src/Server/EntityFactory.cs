/*
 * Builds entities either from named templates or from ad-hoc sets of component types, and hands
 * out their ids. Each creation goes through CreateRawEntity, which assigns or reserves the id and
 * marks the entity Inactive. FillEntityComponentsList then creates the components through
 * registered create callbacks and applies each component template. Dynamic templates are kept per
 * set of component types in a dictionary that is replaced as a whole under a lock. An explicit id
 * is invalidated in all three id generators, so none hands it out again before wrapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Seltalia.Shared;
using Seltalia.Server.Serialization;
using UnityEngine;

namespace Seltalia.Server
{
    public class EntityFactory : IEntityTemplates, IEntityCreator
    {
        /// <summary>
        /// InitComponent registers create callbacks here per type, and Entity.AddNoEndCreate uses
        /// them as well as this factory.
        /// </summary>
        internal ComponentCreator componentCreator = new ComponentCreator();
        Dictionary<string, EntityTemplate> entityTemplates = new Dictionary<string, EntityTemplate>();
        /// <summary>
        /// Keys compare by reference because HashSet&lt;Type&gt; does not override equality, so a
        /// lookup hits only for the same set object that was stored.
        /// </summary>
        internal Dictionary<HashSet<Type>, EntityTemplate> dynamicTemplates = new Dictionary<HashSet<Type>, EntityTemplate>();
        private object dynamicTemplatesLock = new object();
        /// <summary>
        /// Persistent ids count up from 1 to 99999, unpersisted ids count up from 100000, and
        /// resource ids count down from -1. CreateRawEntity draws generated ids from the
        /// unpersisted generator.
        /// </summary>
        EntityIdGenerator persistIdGenerator = new EntityIdGenerator(1, 99999);
        EntityIdGenerator unpersistIdGenerator = new EntityIdGenerator(100000);
        EntityIdGenerator resourceIdGenerator = new EntityIdGenerator(-1);

        public static IEntityTemplates Instance { get; private set; }
        internal static IEntityCreator Creator
        {
            get { return Instance as IEntityCreator; }
        }

        Dictionary<Type,IComponentTemplate> componentDefaultTemplates = new Dictionary<Type, IComponentTemplate>();

        public EntityFactory()
        {
            // Instance is overwritten by each new factory, so the most recently constructed one is
            // returned.
            Instance = this;
        }

        // IEntityTemplates
        public IEnumerable<EntityTemplate> NamedTemplates
        {
            get { return entityTemplates.Values; }
        }

        public EntityTemplate GetEntityTemplate(string objectName)
        {
            if (string.IsNullOrEmpty(objectName))
                return null;
            EntityTemplate template;
            if (entityTemplates.TryGetValue(objectName, out template))
                return template;
            return null;
        }

        public void RegisterComponentDefaultTemplate(Type type, IComponentTemplate temp)
        {
            // Dictionary.Add throws if a default template is registered twice for the same type.
            componentDefaultTemplates.Add(type, temp);
        }

        public IComponentTemplate GetComponetDefaultTemplate(Type type)
        {
            IComponentTemplate comp;
            componentDefaultTemplates.TryGetValue(type, out comp);
            // A missing default template asserts and returns null.
            LoggingBase<IComponent>.Assert(comp != null, "Cannot find ComponentDefaultTemplate: {0}", type.Name);
            return comp;
        }

        public void RegisterEntityTemplate(EntityTemplate template)
        {
            // Registering an existing name replaces the earlier template.
            entityTemplates[template.Name] = template;
        }

        public Entity CreateInstanceFromComponentType(Type componentType, int id, params Type[] additionalComponents)
        {
            HashSet<Type> neededTypes = new HashSet<Type>();
            // The dependencies of the main type and of each additional type are merged into one
            // set, so shared dependencies are created only once.
            foreach (var type in new [] { componentType }.Concat(additionalComponents))
            {
                TypeManager.Instance.CollectAllDependencies(neededTypes, type);
            }
            var template = GetEmptyDynamicTemplate(neededTypes);
            // Components are created here rather than in CreateRawEntity. Each one is then
            // snapshotted into a component template, and these snapshots replace the dynamic
            // template's list.
            var instance = CreateRawEntity(id, template, neededTypes, false);
            foreach (var neededType in neededTypes)
            {
                instance.Components.Add(componentCreator.GetCreateCallback(neededType).Invoke(instance));
            }

            List<IComponentTemplate> comps = new List<IComponentTemplate>();
            SerializationContext context = new SerializationContext();
            foreach (IComponent cmp in instance.CmpList())
            {               
                comps.Add(ComponentTemplate.Create(cmp, context));
            }
            instance.Template.componentTemplates = comps;
            return instance;
        }

        EntityIdGenerator FindIdGenerator(IEnumerable<Type> componentTypes)
        {
            return unpersistIdGenerator;
        }

        internal Entity CreateRawEntity(int id, EntityTemplate template, IEnumerable<Type> componentTypes, bool createComponents)
        {
            return CreateRawEntity(id, template, componentTypes, createComponents, template.Owner);
        }

        internal Entity CreateRawEntity(int id, EntityTemplate template, IEnumerable<Type> componentTypes, bool createComponents, OwnerEn owner)
        {
            // Id 0 means a new id is generated. Any other id is reserved by advancing every
            // generator whose range contains it.
            if (id == 0)
            {
                id = FindIdGenerator(componentTypes).CreateId();
            }
            else
            {
                persistIdGenerator.InvalidateId(id);
                unpersistIdGenerator.InvalidateId(id);
                resourceIdGenerator.InvalidateId(id);
            }



            var instance = new Entity(id, template, owner);
            if (createComponents)
            {
                foreach (var neededType in componentTypes)
                {
                    var callback = componentCreator.GetCreateCallback(neededType);
                    instance.Components.Add(callback.Invoke(instance));
                }
            }
            // The entity leaves Uninitialized only after construction and any component creation.
            instance.Lifetime = Entity.LifetimeEn.Inactive;
            return instance;
        }

        public EntityTemplate GetEmptyDynamicTemplate(HashSet<Type> types)
        {
            EntityTemplate template;
            // Lookups run without the lock; only writers take it.
            if (dynamicTemplates.TryGetValue(types, out template))
                return template;
            lock (dynamicTemplatesLock)
            {
                // copy out the values instead of appending because there might still be other threads reading while we edit
                var newDynTemps = new Dictionary<HashSet<Type>, EntityTemplate>(dynamicTemplates);
                // A writer fills a copy and publishes it with a single reference assignment, so
                // unlocked readers see either the old map or the new one.
                template = EntityTemplate.CreateEmptyDynamic();
                newDynTemps.Add(types, template);
                dynamicTemplates = newDynTemps;
            }
            return template;
        }

        public Entity CreateInstanceFromTemplate(EntityTemplate template, int id)
        {
            DebugUtils.Assert(template != null, "Trying to create a null-EntityTemplate. Maybe some reference is missing? Try Asset Problems scanning..");
            if (template == null)
                return null;

            LoggingBase<IComponent>.Assert(!template.IsAbstract, "Cannot instantiate abstract template '{0}'", template.Name);
            // No components are created at this step; FillEntityComponentsList creates and
            // configures them once the raw entity exists.
            var instance = CreateRawEntity(id, template, template.CmpList().Select(c => c.ComponentType),
                false);

            FillEntityComponentsList(instance.Components, template, instance);
            return instance;
        }

        internal void FillEntityComponentsList(List<IComponent> components, EntityTemplate template, Entity entity)
        {
            var context = new SerializationContext();
            // complete all the incomplete components
            // we have to keep track of which components we already have because Applying an incomplete template ensures a certain order
            // if there's already a instance of a component, this noes not need to be enforced, and calling Apply might destroy the created instance
            // so we keep track of which components we have to avoid calling Apply on the ones we don't actually have to apply on.
            HashSet<string> componentsAlreadyApplied = null;
            // Incomplete templates are resolved once per template. Each becomes a deserialized
            // component and a full component template, and then the incomplete list is cleared, so
            // later instances use only componentTemplates.
            if (template.incompleteComponentTemplates != null)
            {
                foreach (var info in template.incompleteComponentTemplates)
                {
                    IComponent comp = null;
                    foreach (var cmp in components)
                    {
                        if (cmp.GetType() != info.ComponentType)
                            continue;
                        if (componentsAlreadyApplied == null)
                            componentsAlreadyApplied = new HashSet<string>();
                        comp = cmp;
                        // Tracking is by type name, so any component template whose type has the
                        // same name is skipped below.
                        componentsAlreadyApplied.Add(cmp.GetType().Name);
                    }
                    if (comp == null)
                    {
                        comp = componentCreator.GetCreateCallback(info.ComponentType).Invoke(entity);
                        if (componentsAlreadyApplied == null)
                            componentsAlreadyApplied = new HashSet<string>();
                        componentsAlreadyApplied.Add(comp.GetType().Name);
                        components.Add(comp);
                    }
                    foreach (var block in info.Blocks)
                    {
                        ComponentCompleteSerializeManager.Instance.DeserializeBlockComplete(comp, block, context);
                    }
                    template.componentTemplates.Add(ComponentTemplate.Create(comp, context));
                }
                template.incompleteComponentTemplates = null;
            }

            // Apply all the componentTemplates


            foreach (IComponentTemplate val in template.componentTemplates)
            {
                LoggingBase<IComponent>.Assert(val != null, "We've got an incomplete component that should have been completed above");
                if (componentsAlreadyApplied != null &&
                    componentsAlreadyApplied.Contains(val.ComponentType.Name))
                    continue;
                // An existing component of the exact type is reused; otherwise a new one is
                // created and appended before Apply runs.
                var cmp = components.FirstOrDefault(c => c.GetType() == val.ComponentType);
                if (cmp == null)
                {
                    cmp = componentCreator.GetCreateCallback(val.ComponentType).Invoke(entity);
                    components.Add(cmp);
                }
                val.Apply(cmp, context);
            }
            // Components implementing IComponentCreationCallback start out pending, so
            // IsInitialized reports them as not yet initialized.
            entity.componentsToBeInitialized = new HashSet<IComponent>(components.Where(c => c is IComponentCreationCallback));
        }

        internal void InitComponent(Type type)
        {
            // Interfaces, abstract types and non-component types are ignored; every other type
            // gets a type registration and a create callback.
            if (type.IsInterface)
                return;
            if (type.IsAbstract)
                return;
            if (!typeof(IComponent).IsAssignableFrom(type))
                return;
            TypeManager.Instance.RegisterType(type);
            componentCreator.RegisterCreateCallback(type);
        }

        public void _ResetIdGenerator()
        {
            // After the reset, the id of every entity in the world is invalidated again so new ids
            // skip past it. The resource generator is left unchanged.
            persistIdGenerator._DebugResetIdGenerator();
            unpersistIdGenerator._DebugResetIdGenerator();
            foreach (var entity in World.All)
            {
                persistIdGenerator.InvalidateId(entity.Id);
                unpersistIdGenerator.InvalidateId(entity.Id);
            }
        }
    }
}
