/*
 * Holds a server-side simulation object made of an owner, an optional parent and child list, and a
 * list of components looked up by type through a per-type cache. Add collects a type's
 * dependencies and creates the missing components. While the entity is in the EndCreate to Dispose
 * lifetime range, Add also registers the new components with the world and runs EndCreate and
 * EndCreateLate on them at once, and owner changes notify the world and listeners under the same
 * condition. Child entities are created through World or EntityFactory and linked to this entity
 * in both directions. Navigation queries resolve the region and the owner's cost field before
 * testing walkability or reachability.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Seltalia.Shared;
using Seltalia.Internal.Server;





namespace Seltalia.Server
{
    /// <summary>
    /// Everything esentially is an entity. Items, rooms, elements, and PCs all are entities.
    /// </summary>
    [NoAliasing]
    public class Entity : IValidatableObject
    {
        /// <summary>
        /// Filled by EntityFactory.FillEntityComponentsList with the components that implement
        /// IComponentCreationCallback. While it is null, IsInitialized reports every component as
        /// initialized.
        /// </summary>
        [NonSerialized]
        internal HashSet<IComponent> componentsToBeInitialized;

        /// <summary>
        /// Cmp(Type) uses this cache.
        /// </summary>
        [NonSerialized]
        private Dictionary<Type, List<IComponent>> componentsCache;

        /// <summary>
        /// Components in insertion order. Cmp scans this list directly when it has four or fewer
        /// entries, and AddNoEndCreate and Remove clear componentsCache whenever they change it.
        /// </summary>
        [PersistAttribute]
        internal List<IComponent> Components = new List<IComponent>();
        [PersistAttribute]
        private OwnerEn owner;
        [PersistAttribute]
        private Entity parent;
        /// <summary>
        /// Null when there are no children: _AddChild creates the list lazily and
        /// _RemoveDeletedChild drops it once the last child is removed, so readers go through
        /// AllChilds.
        /// </summary>
        [PersistAttribute]
        private List<Entity> childs;

        /// <summary>
        /// Lifetime keeps its default, Uninitialized, here; EntityFactory.CreateRawEntity moves it
        /// to Inactive after construction.
        /// </summary>
        internal Entity(int objectId, EntityTemplate template, OwnerEn owner)
        {
            Id = objectId;
            Template = template;
            this.owner = owner;
        }

        /// <summary>
        /// The definition of the entity.
        /// </summary>
        [PersistAttribute]
        public EntityTemplate Template { get; internal set; }

        /// <summary>
        /// Returns the id the entity was created with.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Returns the non-scene template of this entity. For scene templates this is the first
        /// base template, if there is one.
        /// </summary>
        public EntityTemplate TemplateNonScene
        {
            get
            {
                // A scene template without base types falls back to itself, so the result is only
                // null if Template is.
                return Template.IsSceneTemplate ?
                    (Template.BaseTypes.FirstOrDefault())  ?? Template :
                    Template;
            }
        }

        public Entity.LifetimeEn Lifetime { get; internal set; }

        /// <summary>
        /// A component counts as initialized when there is no pending set or it is no longer in
        /// that set.
        /// </summary>
        public bool IsInitialized(IComponent component)
        {
            return componentsToBeInitialized == null || !componentsToBeInitialized.Contains(component);
        }

        /// <summary>
        /// EndCreate already counts as valid, so components get change notifications while the
        /// entity is still finishing creation. Dispose counts too, so the components of an entity
        /// being destroyed are still disposed. Inactive, Uninitialized and Destroyed are outside
        /// the range.
        /// </summary>
        public bool Valid => Lifetime > LifetimeEn.Inactive && Lifetime < LifetimeEn.Destroyed; // we are aware in EndCreate, so that components can already respond to changes.

        #region Location

        #region Owner
        /// <summary>
        /// Indicates who can observe things in the simulation
        /// </summary>
        public OwnerEn Owner
        {
            get { return this.owner; }
            set
            {
                // Assigning the current owner returns early, so nothing is logged and no
                // notification fires.
                if (this.owner == value)
                    return;

                var oldOwner = this.owner;

                this.owner = value;
                // Changes away from Invalid are not logged.
                if (oldOwner != OwnerEn.Invalid)
                {
                    Log("Owner changed from {0} to {1}", oldOwner, this.owner);
                }

                // Notifications run only for valid entities, in a fixed order: the world first,
                // then the prefab reference, then OnOwnerChanged listeners. On an Inactive entity
                // the new owner is only stored.
                if (this.Valid)
                {
                    ((WorldImpl)World.Instance).OnOwnerChanged(this, oldOwner);

                    if (this.Has<PrefabReference>())
                    {
                        REntityReference.SetNewOwner(this, value);
                    }

                    this.OnOwnerChanged.Raise(this, oldOwner);
                }
            }
        }
        #endregion



        #region Parent & Child relationship

        /// <summary>
        /// Gets the real parent model or null if it has no root.
        /// </summary>
        public Entity Parent
        {
            get
            {
                return parent;
            }
        }

        /// <summary>
        /// Writes only the parent field and leaves both entities' child lists untouched, whereas
        /// BeginCreateChild links both sides.
        /// </summary>
        public void _SetParent(Entity p)
        {
            parent = p;
        }

        /// <summary>
        /// Gets all child models.
        /// </summary>
        public IList<Entity> AllChilds
        {
            // Returns an empty list when there are no children, so callers can enumerate without a
            // null check.
            get { return childs ?? (IList<Entity>)EvilEnumerable.Empty<Entity>(); }
        }

        /// <summary>
        /// Find the first child model of a template.
        /// </summary>
        public Entity Child(EntityTemplate template)
        {
            // Compares through TemplateNonScene, so a child created from a scene template is
            // tested against its first base template.
            return AllChilds.FirstOrDefault(e => e.TemplateNonScene.IsA(template));
        }

        /// <summary>
        /// Find the first child model with a specific name in it's template's name (the part after the last dot).
        /// </summary>
        public Entity Child(string name)
        {
            foreach (var child in AllChilds)
            {
                var str = child.Template.Name;
                // Compares the text after the last dot. With no dot, LastIndexOf gives -1 and the
                // whole name is compared. For a template named Items.Sword, Child("Sword")
                // matches.
                if (str.Substring(str.LastIndexOf('.') + 1) == name)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Calls .Child(name) and then .Cmp(T) on it.
        /// </summary>
        public T Child<T>(string name)
        {
            var child = Child(name);
            if (child != null)
                return child.Cmp<T>();
            return default(T);
        }

        /// <summary>
        /// Calls .Child(EntityTemplate) and then .Cmp(T) on it.
        /// </summary>
        public T Child<T>(EntityTemplate template)
        {
            var child = Child(template);
            if (child != null)
                return child.Cmp<T>();
            return default(T);
        }

        /// <summary>
        /// Yields one component per child, the one Cmp&lt;T&gt; returns, and skips children that
        /// have none.
        /// </summary>
        public IEnumerable<T> Childs<T>()
        {
            foreach (var child in AllChilds)
            {
                var cmp = child.Cmp<T>();
                if (cmp != null)
                    yield return cmp;
            }
        }

        #endregion

        #region Managers

        /// <summary>
        /// Get manager instance, e.g. the stimulus manager to create a stimulus.
        /// </summary>
        public T GetManager<T>() where T : IComponent
        {
            return GetManager<T>(true);
        }

        /// <summary>
        /// Get manager instance, e.g. the stimulus manager to create a stimulus.
        /// </summary>
        public T GetManager<T>(bool assertOnMissing) where T : IComponent
        {
            // Looked up by this entity's Owner. A missing manager is returned as null, and the
            // assertion fires only when assertOnMissing is true.
            var ret = ManagerComponentHelper.GetInstance<T>(Owner, false);
            LoggingBase<Entity>.Assert(this, ret != null || !assertOnMissing, "Failed to get a '{0}' manager for owner '{1}'", typeof(T).Name, owner);
            return ret;
        }

        public Location Location
        {
            get { return this.Cmp<Location>(); }
        }

        public Interactable Interactable
        {
            get { return this.Cmp<Interactable>(); }
        }

        public Combat Combat
        {
            get { return this.Cmp<Combat>(); }
        }

        public Brain Brain
        {
            get { return this.Cmp<Brain>(); }
        }

        public EvilHandPickup Pickup
        {
            get { return this.Cmp<EvilHandPickup>(); }
        }

        public TileArea Area
        {
            get { return this.Cmp<TileArea>(); }
        }

        /// <summary>
        /// Unlike most accessors here, reading Fight adds a FightActivity when it is missing. That
        /// runs Add with its dependencies and, on a valid entity, EndCreate.
        /// </summary>
        public FightActivity Fight
        {
            get { return this.CmpOrAdd<FightActivity>(); }
        }

        public Whiteboard.Accessor WhiteboardOwner
        {
            // A new Accessor is built on every read.
            get { return new Whiteboard.Accessor(this); }
        }

        public ServerAnimation ServerAnimation
        {
            // Like Fight, reading this can add the component and its dependencies.
            get { return this.CmpOrAdd<ServerAnimation>(); }
        }

        public FarseerBody Body
        {
            get { return this.Cmp<FarseerBody>(); }
        }

        public Attack Attack
        {
            get { return this.Cmp<Attack>(); }
        }

        public PhxSensorComponent SensorComponent
        {
            get { return this.Cmp<PhxSensorComponent>(); }
        }

        public PhxStimulus Stimulus
        {
            get { return this.Cmp<PhxStimulus>(); }
        }

        public Energy Energy
        {
            get { return this.Cmp<Energy>(); }
        }

        public Puppet Puppet
        {
            // Like Fight, reading this can add the component and its dependencies.
            get { return this.CmpOrAdd<Puppet>(); }
        }

        #endregion

        #region Regions



        /// <summary>
        /// In which region a entity is located
        /// </summary>
        public Region Region
        {
            // The region is resolved from the entity on every read and is not stored.
            get { return Server.Region.GetRegion(this); }
        }

        #endregion

        #endregion

        #region EntityEvents

        public delegate void OnRegionChangedFn(Region oldRegion);
        public EventRegistrar<OnRegionChangedFn, Region> OnRegionChanged
        {
            // Each read builds a new registrar bound to this entity and the event's name string.
            get { return new EventRegistrar<OnRegionChangedFn, Region>(this, "OnRegionChanged"); }
        }

        public delegate void OnOwnerChangedFn(Entity entity, OwnerEn oldOwner);

        /// <summary>
        /// EntityEvent dispatched when entity changes the owner.
        /// </summary>
        public EventRegistrar<OnOwnerChangedFn, Entity, OwnerEn> OnOwnerChanged
        {
            get { return new EventRegistrar<OnOwnerChangedFn, Entity, OwnerEn>(this, "OnOwnerChanged"); }
        }

        public EventRegistrar<EventManager.SenderOnly<Entity>, Entity> OnBeforeDestroyed
        {
            get { return new EventRegistrar<EventManager.SenderOnly<Entity>, Entity>(this, "OnBeforeDestroyed"); }
        }
        #endregion

        #region Entity specific Logging

        /// <summary>
        /// Calls are kept only where DEBUG is defined at the call site, which this file does at its
        /// top.
        /// </summary>
        [Conditional("DEBUG")]
        public void Log(string text, params object[] param)
        {
            EvilLog.Log(this, text, param);
        }
        #endregion

        #region Creation of child entities

        public Entity BeginCreate(EntityTemplate template)
        {
            // Templates listed as children of this entity's template become linked children. Any
            // other template is created standalone through World, with this entity's owner copied
            // but no parent link.
            if (Template.Childs.Contains(template))
                return BeginCreateChild(template, false);

            LoggingBase<IComponent>.AssertC(this, template != null, "Attempt to BeginCreate null-template");
            var entity = World.BeginCreate(template);
            LoggingBase<IComponent>.AssertC(this, entity != null, "Could not BeginCreate template: {0}", template);
            entity.Owner = Owner;
            return entity;
        }

        public Entity BeginCreateChild(EntityTemplate childTemplate, bool onlyOnce)
        {
            LoggingBase<IComponent>.AssertC(this, Template.Childs.Contains(childTemplate), "At the moment, only child templates can be created as child entities");
            Entity child;
            // An only-once child with a scene entity id is created directly from the template
            // under that fixed id, which CreateRawEntity reserves in the id generators. Otherwise
            // World assigns the id.
            if (onlyOnce && childTemplate.SceneEntityId != 0)
            {
                child = EntityFactory.Creator.CreateInstanceFromTemplate(childTemplate, childTemplate.SceneEntityId);
                child.Owner = Owner;
            }
            else
            {
                child = World.BeginCreate(childTemplate);
                child.Owner = Owner;
            }
            // Links both directions: the child joins this entity's list and gets this entity as
            // its parent.
            _AddChild(child);
            child.parent = this;
            if (onlyOnce)
            {
                // Only-once children that carry a PrefabReference are flagged on it.
                var prefabReference = child.Cmp<PrefabReference>();
                if (prefabReference != null)
                    prefabReference.OnlyOnceChild = true;
            }
            return child;
        }

        internal void _AddChild(Entity child)
        {
            if (childs == null)
                childs = new List<Entity>();
            childs.Add(child);
        }

        internal void _RemoveDeletedChild(Entity child)
        {
            if (childs != null)
            {
                childs.Remove(child);
                if (childs.Count == 0)
                    childs = null;
            }
        }

        #endregion

        #region Components

        internal IEnumerable<IComponent> GetSortedComponents()
        {
            return GetSortedComponents(ComponentComparer.CompareMode.CREATION);
        }

        internal IEnumerable<IComponent> GetSortedComponents(ComponentComparer.CompareMode compareMode)
        {
            // Sorts a copy, so the order of Components, which decides Cmp's first match, stays
            // unchanged.
            var sorted = new List<IComponent>(CmpList());
            sorted.Sort(new ComponentComparer(compareMode));
            return sorted;
        }

        public T Cmp<T>()
        {
            // Asking for Entity returns the entity itself rather than searching the components.
            if (typeof(T) == typeof(Entity))
                return (T)(object)this;
            return (T)(object)Cmp(typeof(T));
        }

        public IComponent Cmp(Type type)
        {
            if (type == null)
                return null;

            // Asserts unless the entity is not Destroyed, or the network server is missing or
            // already shut down.
            LoggingBase<IComponent>.AssertC(this, Lifetime != LifetimeEn.Destroyed || NetworkServer.Instance == null || NetworkServer.Instance.IsShutdown, "Entity.Cmp<{0}>() called on an already destroyed entity", type.Name);

            List<IComponent> matches;
            // A cache hit returns the first component that matched when the list was built. Only
            // non-empty lists are cached, so index 0 always exists.
            if (componentsCache != null && componentsCache.TryGetValue(type, out matches))
                return matches[0];

            // Small entities are scanned directly without using the cache, so a lookup costs at
            // most four type checks.
            if (Components.Count <= 4)
            {
                for (int i = 0; i < Components.Count; i++)
                {
                    if (type.IsAssignableFrom(Components[i].GetType()))
                        return Components[i];
                }
                return null;
            }

            // Larger entities collect every component assignable to the type, cache that list and
            // return its first entry. A type with no match is not cached and is scanned again on
            // every call.
            IComponent first = null;
            matches = null;
            foreach (var cmp in CmpList())
            {
                if (!type.IsAssignableFrom(cmp.GetType()))
                    continue;
                if (matches == null)
                    matches = new List<IComponent>();
                matches.Add(cmp);
                if (first == null)
                    first = cmp;
            }
            if (matches != null)
            {
                if (componentsCache == null)
                    componentsCache = new Dictionary<Type, List<IComponent>>();
                componentsCache[type] = matches;
            }
            return first;
        }

        public IComponent CmpOrAdd(Type type)
        {
            var cmp = Cmp(type);
            if (cmp == null)
                cmp = Add(type);
            return cmp;
        }

        public T CmpOrAdd<T>() where T : IComponent
        {
            T cmp = this.Cmp<T>();
            if (cmp != null)
                return cmp;
            return this.Add<T>();
        }

        public T Add<T>() where T : IComponent
        {
            return (T)Add(typeof(T));
        }

        public IComponent Add(Type type)
        {
            // Types marked NoDynamicAdd are rejected by assertion; a null type skips the check.
            LoggingBase<IComponent>.Assert(type == null || TypeUtils.GetCustomAttribute<NoDynamicAddAttribute>(type) == null, "Dynamically Adding a component of type {0} with attribute NoDynamicAdd to {1} is not allowed.", type, this);
            LoggingBase<IComponent>.EntityDebug(this, "Entity.Add: {0}", type);

            // neededTypes receives the requested type plus all of its dependencies, so one call
            // can add several components.
            var neededTypes = new HashSet<Type>();
            // New components are gathered for setup only when the entity is Valid. On an
            // Uninitialized or Inactive entity they are just appended.
            var addedComponents = Valid ? new List<IComponent>() : null;
            TypeManager.Instance.CollectAllDependencies(neededTypes, type);

            IComponent result = null;
            foreach (var neededType in neededTypes)
            {
                // Types already present are skipped. If the requested type itself already exists,
                // result stays null.
                if (Has(neededType))
                    continue;
                var cmp = AddNoEndCreate(neededType);
                if (neededType == type)
                    result = cmp;
                if (addedComponents != null)
                    addedComponents.Add(cmp);
            }

            // Each new component is registered with the world by its type before EndCreate and
            // then EndCreateLate run on the added set.
            if (addedComponents != null)
            {
                foreach (var cmp in addedComponents)
                {
                    ((WorldImpl)World.Instance).RegisterComponentType(cmp, cmp.GetType());
                }
                WorldImpl.DoEndCreate(this, addedComponents, true);
                WorldImpl.DoEndCreateLate(this, addedComponents, true);
            }
            return result;
        }

        internal IComponent AddNoEndCreate(Type type)
        {
            // Returns null and leaves Components unchanged when no create callback is registered
            // for the type or the callback produces nothing.
            var callback = ((EntityFactory)EntityFactory.Instance).componentCreator.GetCreateCallback(type);
            if (callback == null)
                return null;
            IComponent component = callback.Invoke(this);
            if (component == null)
                return null;
            // Asserts that no component of exactly this type is already present.
            LoggingBase<IComponent>.AssertC(this, !Components.Any(c => c.GetType() == component.GetType()), "The entity {0} already contains a component of type {1}", this, component.GetType().Name);
            Components.Add(component);
            // Cached match lists could miss the new component, so the whole cache is dropped.
            componentsCache = null;
            return component;
        }

        [Obsolete("Dynamic Removal of components breaks EvilRequireComponent semantic and isn't necessary in 99% of the cases either.")]
        public bool Remove(IComponent component)
        {
            // Returns false for null or for a component not on this entity. Otherwise the
            // component is removed, unregistered by type and disposed.
            if (component == null)
                return false;
            if (!Components.Remove(component))
                return false;
            componentsCache = null;
            ((WorldImpl)World.Instance).UnregisterComponentType(component, component.GetType());
            DisposeComponent(component);
            return true;
        }

        private void DisposeComponent(IComponent component)
        {
            // Components that fail validation are skipped entirely. Valid ones are disposed first,
            // and then their updater is unregistered.
            if (!ValidateObjectExtension.IsValid(component))
                return;
            if (component is IDisposable)
                ((IDisposable)component).Dispose();
            if (component is IComponentUpdate)
                AI.Updater.UnregisterUpdater((IComponentUpdate)component);
        }

        public IEnumerable<T> CmpList<T>()
        {
            return CmpList(typeof(T)).Cast<T>();
        }

        public IEnumerable<IComponent> CmpList(Type type)
        {
            if (type == null)
                return CmpList();
            // Filtering is deferred, so the sequence reflects Components at the time it is
            // enumerated.
            return Components.Where(c => type.IsAssignableFrom(c.GetType()));
        }

        public IEnumerable<IComponent> CmpList()
        {
            // Returns the live list, not a copy.
            return Components;
        }

        public bool Has<T>()
        {
            return Has(typeof(T));
        }

        public bool Has(Type type)
        {
            // Only non-empty match lists are cached, so a cached key means a match exists.
            if (componentsCache != null && componentsCache.ContainsKey(type))
                return true;
            return Cmp(type) != null;
        }

        public int GetEntityPriority()
        {
            // Takes the lowest EntityConstructionPriority among prioritized components: priorities
            // 3 and 1 give 1. With none, the result is 0.
            int? priority = null;
            foreach (var cmp in Components)
            {
                var prioritized = cmp as IComponentEntityPriorized;
                if (prioritized == null)
                    continue;
                int cmpPriority = (int)prioritized.EntityConstructionPriority;
                priority = priority.HasValue ? Math.Min(priority.Value, cmpPriority) : cmpPriority;
            }
            return priority.GetValueOrDefault();
        }

        #endregion

        public override string ToString()
        {
            return Id + " " + Template.Name;
        }

        #region Navigation

        public bool IsWalkable(Pos target)
        {
            return IsWalkable(target, false);
        }

        public bool IsWalkable(Pos target, bool dungeonCostlyIsUnwalkable)
        {
            // With dungeonCostlyIsUnwalkable, cells costing 50000 or more are unwalkable;
            // otherwise only negative costs and int.MaxValue fail. A cell costing 60000 is
            // walkable only when the flag is false.
            int maxCost = dungeonCostlyIsUnwalkable ? 50000 : int.MaxValue;
            Region region = Server.Region.GetRegion(target);
            if (region == null)
                return false;
            LoggingBase<Entity>.Assert(this, Owner != OwnerEn.Invalid, "Entity.IsWalkable called for entity with invalid owner");
            // The cost field depends on both the target's region and this entity's owner. A
            // missing region or field counts as unwalkable.
            ICostField costField = ServerUtils.GetCostField(region, Owner);
            if (costField == null)
                return false;
            // The target is converted into a nav cell relative to the start of the field's bounds
            // before the lookup.
            int cost = costField.GetCost(NavCellExtensions.ToNavCell(target, costField.Bounds.Start));
            if (cost < 0)
                return false;
            if (cost >= maxCost)
                return false;
            return true;
        }

        public bool IsReachable(Pos target)
        {
            var location = this.Location;
            LoggingBase<IComponent>.AssertC(this, location != null, "IsReachable overload from 'our' position needs a Location component.");
            if (location == null)
                return false;
            return IsReachable(location.Position, target);
        }

        public bool IsReachable(Pos start, Pos target)
        {
            Region startRegion = Server.Region.GetRegion(start);
            Region targetRegion = Server.Region.GetRegion(target);
            LoggingBase<IComponent>.AssertC(this, startRegion != null && targetRegion != null, "Called IsReachable from outside a region or into no region (start: {0}, target: {1})", start, target);
            // Positions in different regions, or outside any region, are unreachable; the
            // flow-field check runs only within a single region.
            if (startRegion != targetRegion || startRegion == null)
                return false;
            ICostField costField = ServerUtils.GetCostField(startRegion, Owner);
            if (costField == null)
                return false;
            return FlowFieldManager.Instance.IsReachable(costField, start, target);
        }

        #endregion

        /// <summary>
        /// Order matters: Valid compares these values numerically and treats EndCreate, Active and
        /// Dispose as valid.
        /// </summary>
        public enum LifetimeEn : byte
        {
            Uninitialized,
            Inactive,
            EndCreate,
            Active,
            Dispose,
            Destroyed,
        }
    }
}
