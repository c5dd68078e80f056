/*
 * Keeps the server's registry of game entities, tracking active and inactive entities by id and a
 * per-type, per-owner index of their components. The index is filled lazily: a type gets an index
 * entry only when first queried, after which registering, unregistering and owner changes keep
 * that entry current. Entities are created in two steps: BeginCreate builds the entity and
 * EndCreate registers it, runs the creation callbacks and marks it active. Destroy and
 * DestroyNextFrame tear entities down, and ActivateEntity moves an inactive entity into the active
 * set. CreateAll builds the whole world, either from scene templates or from a savegame stream, in
 * a fixed order of creating, filling, linking, applying saved state and end-create callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Seltalia.Evil;
using Seltalia.Internal.Server;
using Seltalia.Server.Serialization;
using Seltalia.Shared;
using static Seltalia.Shared.Updater;
using UnityEngine;

namespace Seltalia.Server
{
    public class WorldImpl : IComponent, IComponentEntityPriorized, IWorld, IValidatableObject
    {
        /// <summary>
        /// Time of the last loading-progress notification; it starts as DateTime.MinValue, so the
        /// first unforced CheckSendStillBootingRpc call always sends.
        /// </summary>
        private DateTime lastSentStillBootingRpc;
        /// <summary>
        /// Entities that exist but are not active, keyed by entity id; they are not part of All and
        /// not in the component index.
        /// </summary>
        private readonly Dictionary<Int32, Entity> inactiveEntities = new Dictionary<Int32, Entity>();
        /// <summary>
        /// Active entities keyed by entity id; this is what All, Get and the component index scan.
        /// </summary>
        private readonly Dictionary<Int32, Entity> objects = new Dictionary<Int32, Entity>();
        /// <summary>
        /// Component index: for each queried type, an array with one slot per OwnerEn value,
        /// indexed by the owner cast to Int32; a slot stays null until a component of that owner is
        /// added.
        /// </summary>
        private readonly Dictionary<Type, List<IComponent>[]> componentListsCache = new Dictionary<Type, List<IComponent>[]>();

        public Entity Entity { get; private set; }

        #region Central management for Components

        /// <summary>
        /// Sends the entity to the active or the inactive registry depending on the flag.
        /// </summary>
        internal void RegisterEntity(Entity entity, Boolean isActive)
        {
            if (isActive)
            {
                RegisterEntity(entity);
            }
            else
            {
                RegisterInactiveEntity(entity);
            }
        }

        private void RegisterInactiveEntity(Entity entity)
        {
            // Dictionary.Add throws on a duplicate key, so a second registration of the same id
            // fails even if the assert does not stop execution.
            LoggingBase<IComponent>.Assert(!inactiveEntities.ContainsKey(entity.Id), "Trying to register the inactive Entity id {0} twice", entity.Id);
            inactiveEntities.Add(entity.Id, entity);
        }

        /// <summary>
        /// Adds an entity to the active set and indexes its components; the entity must still be
        /// Inactive and leaves as EndCreate, which EndCreate and DoAllEndCreates later turn into
        /// Active.
        /// </summary>
        internal void RegisterEntity(Entity newObject)
        {
            LoggingBase<IComponent>.Assert(!objects.ContainsKey(newObject.Id), "Trying to register the Entity id {0} twice", newObject.Id);
            LoggingBase<IComponent>.Assert(newObject.Lifetime == Entity.LifetimeEn.Inactive);
            objects.Add(newObject.Id, newObject);
            newObject.Lifetime = Entity.LifetimeEn.EndCreate;
            foreach (var ic in newObject.CmpList())
            {
                RegisterComponentType(ic, ic.GetType());
            }
        }

        /// <summary>
        /// Adds the component to the index entry of the given type, then recurses over the base
        /// class chain and every implemented interface. Only types already present in the cache are
        /// updated; other types are built by a full scan on their first query.
        /// </summary>
        internal void RegisterComponentType(IComponent component, Type type)
        {
            List<IComponent>[] lists;

            if (componentListsCache.TryGetValue(type, out lists))
            {
                List<IComponent> list = lists[(Int32)component.Entity.Owner];
                if (list == null)
                {
                    list = new List<IComponent>();
                    lists[(Int32)component.Entity.Owner] = list;
                }
                // An interface can be reached both directly and through a base class, so the same
                // list can be visited more than once; the Contains check keeps one entry per
                // component.
                if (!list.Contains(component))
                {
                    list.Add(component);
                }
            }

            if (type.BaseType != null)
            {
                RegisterComponentType(component, type.BaseType);
            }

            foreach (Type iface in type.GetInterfaces())
            {
                RegisterComponentType(component, iface);
            }
        }

        /// <summary>
        /// Mirror of RegisterComponentType: removes the component from every cached type it is
        /// listed under, walking base classes and interfaces, and stops before System.Object.
        /// </summary>
        internal void UnregisterComponentType(IComponent component, Type type)
        {
            List<IComponent>[] lists;

            if (componentListsCache.TryGetValue(type, out lists))
            {
                var list = lists[(Int32)component.Entity.Owner];
                if (list != null)
                {
                    list.Remove(component);
                }
            }

            if (type.BaseType != typeof(System.Object) && type.BaseType != null)
            {
                UnregisterComponentType(component, type.BaseType);
            }

            foreach (Type iface in type.GetInterfaces())
            {
                UnregisterComponentType(component, iface);
            }
        }

        /// <summary>
        /// Moves every component of the entity from the old owner's slot to the new owner's slot in
        /// each cached type it belongs to.
        /// </summary>
        internal void OnOwnerChanged(Entity entity, OwnerEn oldOwner)
        {
            foreach (var ic in entity.CmpList())
            {
                OnOwnerChanged(ic, (Int32)entity.Owner, (Int32)oldOwner, ic.GetType());
            }
        }

        /// <summary>
        /// Only moves the component when it was found in the old owner's list, so a type cached
        /// without this component is left unchanged.
        /// </summary>
        void OnOwnerChanged(IComponent component, Int32 newOwner, Int32 oldOwner, Type type)
        {
            List<IComponent>[] lists;

            if (componentListsCache.TryGetValue(type, out lists))
            {
                var oldList = lists[oldOwner];
                if (oldList != null && oldList.Remove(component))
                {
                    var newList = lists[newOwner];
                    if (newList == null)
                    {
                        newList = new List<IComponent>();
                        lists[newOwner] = newList;
                    }
                    newList.Add(component);
                }
            }

            if (type.BaseType != typeof(System.Object) && type.BaseType != null)
            {
                OnOwnerChanged(component, newOwner, oldOwner, type.BaseType);
            }

            foreach (Type iface in type.GetInterfaces())
            {
                OnOwnerChanged(component, newOwner, oldOwner, iface);
            }
        }

        /// <summary>
        /// Second half of Destroy: the entity must be in Dispose and ends in Destroyed. It returns
        /// false when the id was not in the active set, and in that case the component index is
        /// left alone.
        /// </summary>
        internal Boolean UnregisterObject(Entity entity)
        {
            LoggingBase<IComponent>.Assert(entity.Lifetime == Entity.LifetimeEn.Dispose);
            entity.Lifetime = Entity.LifetimeEn.Destroyed;
            if (!objects.Remove(entity.Id))
            {
                return false;
            }

            foreach (IComponent comp in entity.CmpList())
            {
                UnregisterComponentType(comp, comp.GetType());
            }

            return true;
        }
        #endregion

        #region Entity Access
        /// <summary>
        /// Only checks the inactive registry; an active entity returns false.
        /// </summary>
        public Boolean IsInactiveEntity(Int32 id)
        {
            return inactiveEntities.ContainsKey(id);
        }

        public IEnumerable<T> CmpList<T>()
        {
            Type type = typeof (T);
            return CmpList(type).Cast<T>();
        }

        /// <summary>
        /// Joins every owner's list for the type; owners with no components (null slots) are
        /// skipped.
        /// </summary>
        public IEnumerable<IComponent> CmpList(Type type)
        {
            List<IComponent>[] lists = CmpListInternal(type);
            return lists.Where(l => l != null).SelectMany(l => l);
        }

        /// <summary>
        /// Returns the cached owner array for the type. On a miss it scans all active entities,
        /// puts every component assignable to the type into its owner's list, and caches the
        /// result. Inactive entities are not scanned, so their components appear only after they
        /// are registered as active.
        /// </summary>
        List<IComponent>[] CmpListInternal(Type type)
        {
            List<IComponent>[] lists;
            if (!componentListsCache.TryGetValue(type, out lists))
            {
                lists = new List<IComponent>[Enum<OwnerEn>.GetNumberOfValues()];
                foreach (var e in All)
                {
                    foreach (IComponent comp in e.CmpList())
                    {
                        if (type.IsAssignableFrom(comp.GetType()))
                        {
                            List<IComponent> list = lists[(Int32)comp.Entity.Owner];
                            if (list == null)
                            {
                                list = new List<IComponent>();
                                lists[(Int32)comp.Entity.Owner] = list;
                            }
                            list.Add(comp);
                        }
                    }
                }
                componentListsCache.Add(type, lists);
            }
            return lists;
        }

        public IEnumerable<T> CmpList<T>(OwnerEn owner)
        {
            Type type = typeof (T);
            return CmpList(type, owner).Cast<T>();
        }

        /// <summary>
        /// Returns the cached list for that owner, or an empty sequence when the owner has no
        /// entry.
        /// </summary>
        public IEnumerable<IComponent> CmpList(Type type, OwnerEn owner)
        {
            List<IComponent>[] lists = CmpListInternal(type);
            return (IEnumerable<IComponent>)lists[(Int32)owner] ?? EvilEnumerable.Empty<IComponent>();
        }

        /// <summary>
        /// Looks in the active set first; the inactive set is searched only when includeInactive is
        /// true. Returns null when the id is in neither.
        /// </summary>
        public Entity Get(Int32 objectId, Boolean includeInactive)
        {
            Entity entity;
            if (objects.TryGetValue(objectId, out entity))
            {
                return entity;
            }
            if (includeInactive && inactiveEntities.TryGetValue(objectId, out entity))
            {
                return entity;
            }
            return null;
        }

        public IEnumerable<Entity> All
        {
            get
            {
                return objects.Values;
            }
        }

        public IEnumerable<Entity> AllInactive
        {
            get
            {
                return inactiveEntities.Values;
            }
        }
        #endregion

        #region World
        /// <summary>
        /// Builds the entity from a template without registering it; the caller may change it
        /// (owner, position) before calling EndCreate.
        /// </summary>
        public Entity BeginCreate(EntityTemplate template)
        {
            Entity entity = EntityFactory.Creator.CreateInstanceFromTemplate(template, 0);
            LoggingBase<IComponent>.EntityDebug(entity, "World.BeginCreate template: {0}", template);
            return entity;
        }

        /// <summary>
        /// Like the template overload, but builds the entity from a main component type plus extra
        /// component types.
        /// </summary>
        public Entity BeginCreate(Type componentType, params Type[] additionalComponents)
        {
            Entity entity = EntityFactory.Creator.CreateInstanceFromComponentType(componentType, 0, additionalComponents);
            LoggingBase<IComponent>.EntityDebug(entity, "World.BeginCreate componentType: {0})", componentType);
            return entity;
        }

        /// <summary>
        /// Completes creation: registers the entity (Inactive to EndCreate), runs the OnEndCreate
        /// and then the OnEndCreateLate callbacks, raises OnEntityCreated and reports the new
        /// entity count.
        /// </summary>
        public void EndCreate(Entity entity)
        {
            LoggingBase<IComponent>.EntityInfo(entity, "World.EndCreate");
            RegisterEntity(entity);
            DoEndCreate(entity, entity.CmpList(), true);
            DoEndCreateLate(entity, entity.CmpList(), true);
            World.OnEntityCreated.Raise(entity);
            // A callback or event handler may already have destroyed the entity, so the lifetime
            // becomes Active only if it is still EndCreate.
            if (entity.Lifetime == Entity.LifetimeEn.EndCreate)
            {
                entity.Lifetime = Entity.LifetimeEn.Active;
            }
            
            
            PerfMon.Report(PerfCat.EntityCount, objects.Count);
        }

        /// <summary>
        /// Runs the creation step for the given components in ascending component priority.
        /// Updaters are registered only for newly created entities; loading passes false and does
        /// not register them here.
        /// </summary>
        internal static void DoEndCreate(Entity entity, IEnumerable<IComponent> components, Boolean isNewCreated)
        {   
            // The sorted list is built once and reused for updater registration, the callbacks and
            // the network registration, so all three see the same order.
            var cmpsOrdered = new List<IComponent>(from ic in components orderby ComponentComparer.GetComponentPriority(ic) select ic);

            if (isNewCreated)      
            {
                foreach (IComponent ic in cmpsOrdered)
                {
                    if (ic is IComponentUpdate)
                    {
                        AI.Updater.RegisterUpdater((IComponentUpdate)ic);
                    }
                }
            }

            foreach (IComponent ic in cmpsOrdered)
            {
                if (ic is IComponentCreationCallback)
                {
                    LoggingBase<IComponent>.EntityDebug(entity, "OnEndCreate: {0} (isNewCreated: {1})", ComponentUtilsServer.GetComponentName(ic), isNewCreated);
                    try
                    {
                        ((IComponentCreationCallback)ic).OnEndCreate(isNewCreated);
                    }
                    catch (Exception ex)
                    {
                        // An exception in one callback is logged and the loop continues, so the
                        // other components are still initialised.
                        LoggingBase<IComponent>.Error(ic, ex);
                    }

                    // Removes the component from the entity's pending-initialisation set; the set
                    // is replaced by null once empty, so null means nothing is pending.
                    if (entity.componentsToBeInitialized != null)
                    {
                        entity.componentsToBeInitialized.Remove(ic);
                        if (entity.componentsToBeInitialized.Count == 0)
                        {
                            entity.componentsToBeInitialized = null;
                        }

                    }
                }
            }
            // Network registration happens only after every OnEndCreate callback has run.
            NOMServer.Instance.RegisterComponent(entity,cmpsOrdered);
        }

        /// <summary>
        /// Second creation pass, called only after DoEndCreate, running OnEndCreateLate in the same
        /// priority order with the same per-component error logging.
        /// </summary>
        internal static void DoEndCreateLate(Entity entity, IEnumerable<IComponent> components, Boolean isNewCreated)
        {
            var cmps = components.OrderBy(c => ComponentComparer.GetComponentPriority(c));
            foreach (IComponent ic in cmps)
            {
                if (ic is IComponentCreationCallbackLate)
                {
                    LoggingBase<IComponent>.EntityDebug(entity, "OnEndCreateLate: {0} (isNewCreated: {1})", ComponentUtilsServer.GetComponentName(ic), isNewCreated);
                    try
                    {
                        ((IComponentCreationCallbackLate)ic).OnEndCreateLate(isNewCreated);
                    }
                    catch (Exception ex)
                    {
                        LoggingBase<IComponent>.Error(ic, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when the factory gives no entity; otherwise the entity is already
        /// registered and active.
        /// </summary>
        public Entity Create(EntityTemplate template)
        {
            Entity entity = BeginCreate(template);
            if (entity == null)
            {
                return null;
            }
            EndCreate(entity);
            return entity;
        }

        /// <summary>
        /// Creates the entity and returns its component of type T.
        /// </summary>
        public T Create<T>(EntityTemplate template) where T : IComponent
        {
            Entity entity = Create(template);
            return entity.Cmp<T>();
        }

        public T Create<T>(params Type[] additionalComponents) where T : IComponent
        {
            Entity entity = Create(typeof(T), additionalComponents);
            return entity.Cmp<T>();
        }


        /// <summary>
        /// Creates and completes an entity from a main component type and optional extra component
        /// types.
        /// </summary>
        public Entity Create(Type mainComponent, params Type[] additionalComponents)
        {
            Entity entity = BeginCreate(mainComponent, additionalComponents);
            EndCreate(entity);
            return entity;
        }

        /// <summary>
        /// Null and already disposed or destroyed entities are ignored, so calling it more than
        /// once is harmless. An inactive entity is only removed from the inactive registry, without
        /// disposal or callbacks.
        /// </summary>
        public void Destroy(Entity entity)
        {
            if (entity == null)
            {
                return;
            }
            LoggingBase<IComponent>.EntityInfo(entity, "Destroy (Lifetime: {0})", entity.Lifetime);
            LoggingBase<IComponent>.AssertC(entity, entity.Lifetime != Entity.LifetimeEn.Uninitialized, "Entity is totally blank. There is probably some error in EntityFactory or you are doing really evil things. Tell Kai.");

            if (entity.Lifetime == Entity.LifetimeEn.Dispose)
            {
                return;
            }
            if (entity.Lifetime == Entity.LifetimeEn.Destroyed)
            {
                return;
            }

            if (entity.Lifetime == Entity.LifetimeEn.Inactive)
            {
                inactiveEntities.Remove(entity.Id);
                return;
            }

            // The before-destroy event fires only for entities that reached EndCreate or Active.
            if (entity.Lifetime == Entity.LifetimeEn.Active || entity.Lifetime == Entity.LifetimeEn.EndCreate)
            {
                entity.OnBeforeDestroyed.Raise(entity);                
            }

            NOMServer.Instance.UnregisterEntity(entity.Id);

            // Setting Dispose before disposing components makes any re-entrant Destroy call on
            // this entity return early, and it is the state UnregisterObject asserts on.
            entity.Lifetime = Entity.LifetimeEn.Dispose;
            // Components are disposed in destruction-priority order; updaters are unregistered
            // after all disposals.
            DoDelete(entity.CmpList());
            UnregisterObject(entity);
            // Children are destroyed after the parent is out of the registry, then the entity is
            // detached from a valid parent.
            foreach (var c in entity.AllChilds)
            {
                Destroy(c);
            }
            if (entity.Parent.IsValid())
            {
                entity.Parent._RemoveDeletedChild(entity);
            }
            // While the network server is running, each component's Entity property is cleared
            // through its setter. Type.GetMethod with NonPublic does not return private members
            // declared on base classes, so the loop walks up the base chain until a class
            // declaring set_Entity is found.
            if (NetworkServer.Instance != null && !NetworkServer.Instance.IsShutdown)
            {
                foreach (IComponent icomp in entity.CmpList())
                {
                    MethodInfo setEntity = null;
                    for (Type current = icomp.GetType(); current != null && setEntity == null; current = current.BaseType)
                    {
                        setEntity = current.GetMethod("set_Entity", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    }

                    if (setEntity != null)
                    {
                        setEntity.Invoke(icomp, new object[] { null });
                    }
                }
            }

            PerfMon.Report(PerfCat.EntityCount, objects.Count);
        }

        /// <summary>
        /// Schedules Destroy for the next frame; the entity travels as the timed event's cookie.
        /// </summary>
        public void DestroyNextFrame(Entity entity)
        {
            TimedEvent te = AI.Updater.AddNextFrame(DestroyNextFrameCallback);
            te.Cookie = entity;
        }

        private void DestroyNextFrameCallback(float timeLeft, TimedEvent timedEvent)
        {
            Entity entity = timedEvent.Cookie as Entity;
            // The entity may have been destroyed or become invalid since it was scheduled, so it
            // is only destroyed if still valid.
            if (entity.IsValid())
            {
                Destroy(entity);
            }
        }

        /// <summary>
        /// Disposes each still-valid component that implements IDisposable, catching and logging
        /// exceptions so one failing component does not stop the rest; then unregisters all updater
        /// components, including invalid ones.
        /// </summary>
        private void DoDelete(IEnumerable<IComponent> component)
        {
            foreach (IComponent ic in component.OrderBy(ic => ComponentComparer.GetComponentPriorityDestruction(ic)))
            {

                LoggingBase<IComponent>.EntityDebug(ic.Entity,"World.DoDelete: {0} (IsValid: {1})", ComponentUtilsServer.GetComponentName(ic), ic.IsValid());
                if (!ic.IsValid())
                {
                    continue;
                }

                //NOTE: Since we now have inheritance, we need to do a weird test!
                bool disposes = typeof(IDisposable).IsAssignableFrom(ic.GetType());

                if (disposes)
                {
                    try
                    {
                        ((IDisposable)ic).Dispose();
                    }
                    catch(Exception ex)
                    {
                        LoggingBase<IComponent>.Error(ic, ex);
                    }
                }
            }
            foreach (IComponent ic in component)
            {
                if (ic is IComponentUpdate)
                {
                    AI.Updater.UnregisterUpdater((IComponentUpdate) ic);
                }
            }
        }
       
        /// <summary>
        /// Turns an inactive entity into an active one by running the full EndCreate on it. If the
        /// entity is not in the inactive registry, nothing happens after the assert.
        /// </summary>
        public void ActivateEntity(Entity entity)
        {

            LoggingBase<IComponent>.EntityInfo(entity, "ActivateEntity");
            LoggingBase<IComponent>.Assert(entity != null, "Null-entity in WorldImpl.ActivateEntity");
            if (entity == null)
            {
                return;
            }
            LoggingBase<Entity>.Assert(entity, inactiveEntities.ContainsKey(entity.Id), "You cannot activate an already active Entity");
            
            if (inactiveEntities.Remove(entity.Id))
            {
                EndCreate(entity);
            }
        }
        #endregion

        #region Loading is now here
        /// <summary>
        /// Fills the component lists of every active and inactive entity from its template. For
        /// proxy entities it then copies values from the original scene template onto the faction
        /// template's components, and finally syncs PlayerStats with the connected players.
        /// </summary>
        void FillEntities(List<EntityTemplate> proxyTemplates)
        {
            var entityFactory = (EntityFactory)EntityFactory.Instance;
            foreach (Entity entity in objects.Values)
            {
                entityFactory.FillEntityComponentsList(entity.Components, entity.Template, entity);
            }
            foreach (Entity entity in inactiveEntities.Values)
            {
                entityFactory.FillEntityComponentsList(entity.Components, entity.Template, entity);
            }

            foreach (EntityTemplate proxyTemplate in proxyTemplates)
            {
                // The proxy template keeps the original scene entity id, which finds the entity
                // that was created from the replacement template.
                Entity proxyEntity = Get(proxyTemplate.SceneEntityId, true);
                LoggingBase<IComponent>.Assert(proxyEntity.Owner == proxyTemplate.Owner, "Incorrect owner for Entity of proxy template [{0}] (entity.Owner: {1} != {2} :temp.Owner)", proxyTemplate, proxyEntity.Owner, proxyTemplate.Owner);
                // Throne-room proxies take their Location and TileArea from the scene; player
                // proxies take PlayerStats, SpellManager, TreasureManager and PrefabReference.
                if (proxyTemplate.Has<ThroneRoom>())
                {
                    proxyTemplate.Cmp<Location>().Apply(proxyEntity.Cmp<Location>());
                    proxyTemplate.Cmp<TileArea>().Apply(proxyEntity.Cmp<TileArea>());

                }
                else if (proxyTemplate.Has<PlayerStats>())
                {
                    proxyTemplate.Cmp<PlayerStats>().Apply(proxyEntity.Cmp<PlayerStats>());
                    proxyTemplate.Cmp<SpellManager>().Apply(proxyEntity.Cmp<SpellManager>());
                    proxyTemplate.Cmp<TreasureManager>().Apply(proxyEntity.Cmp<TreasureManager>());
                    proxyTemplate.Cmp<PrefabReference>().Apply(proxyEntity.Cmp<PrefabReference>());
                }
            }

            //Hack to ensure that all in-game clients of a playerstats are updated that might be assigned later
            foreach (PlayerStats playerStats in World.CmpList<PlayerStats>())
            {
                // Entities whose owner has no connected player keep their stored stats.
                Player player = NetworkServer.Instance.GetPlayer(playerStats.Entity.Owner);
                if (player == null)
                {
                    continue;
                }
                playerStats.CurrentFaction = player.Faction;
                playerStats.PlayerName = player.Name;
                playerStats.PlayerColorIndex = player.ColorIndex;
                // In the two team modes, owners SinglePlayer and Player2 form Alliance1 and
                // Player3 and Player4 form Alliance2; any other owner keeps its alliance.
                if (ServerUtils.CurrentGameMode == GameMode.TeamDeathmatch || ServerUtils.CurrentGameMode == GameMode.TeamDomination)
                {
                    if (playerStats.Entity.Owner == OwnerEn.SinglePlayer || playerStats.Entity.Owner == OwnerEn.Player2)
                    {
                        playerStats.Alliance = AllianceEn.Alliance1;
                    }
                    else if (playerStats.Entity.Owner == OwnerEn.Player3 || playerStats.Entity.Owner == OwnerEn.Player4)
                    {
                        playerStats.Alliance = AllianceEn.Alliance2;
                    }
                }
            }
        }

        /// <summary>
        /// Links each parent to its listed child ids in both directions. Ids are resolved among
        /// active and inactive entities; missing ids are logged and skipped.
        /// </summary>
        void AddChildren(Dictionary<Entity, Int32[]> children)
        {
            foreach (var kvp in children)
            {
                foreach (Int32 childID in kvp.Value)
                {
                    Entity child = Get(childID, true);
                    if (child != null)
                    {
                        kvp.Key._AddChild(child);
                        child._SetParent(kvp.Key);
                    }
                    else
                    {
                        LoggingBase<IComponent>.Warn("Could not find child Entity {0} referenced in '{1}'", childID, kvp.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Applies saved component state in two passes. The first pass adds every saved component
        /// type the entity lacks (unless the type has NoDynamicAdd), so all components exist on all
        /// entities before any saved state is applied.
        /// </summary>
        void ApplySavegameChanges(Dictionary<int, EntityTemplate> savedTemplates)
        {
            SerializationContext context = new SerializationContext();
            foreach (var kvp in savedTemplates)
            {
                Entity entity = Get(kvp.Key, true);
                LoggingBase<IComponent>.Assert(entity != null, "Could not get Entity [{0}] to apply EntityTemplate: {1}", kvp.Key, kvp.Value);
                if (entity == null)
                {
                    continue;
                }
                foreach (IComponentTemplate cmpTemplate in kvp.Value.CmpList())
                {
                    CheckSendStillBootingRpc();

                    Type type = cmpTemplate.ComponentType;
                    IComponent comp = entity.Cmp(type);
                    if (comp == null && type.GetCustomAttribute<NoDynamicAddAttribute>() == null)
                    {
                        entity.AddNoEndCreate(cmpTemplate.ComponentType);
                    }
                }
            }

            // The second pass first moves entities that are inactive in the scene but saved as
            // active into the active registry, then applies each saved component template with one
            // shared context.
            foreach (var kvp in savedTemplates)
            {
                Entity entity = Get(kvp.Key, true);
                if (entity == null)
                {
                    continue;
                }
                if (inactiveEntities.ContainsKey(kvp.Key) && kvp.Value.IsActive)
                {
                    inactiveEntities.Remove(kvp.Key);
                    RegisterEntity(entity);
                }

                foreach (IComponentTemplate cmpTemplate in kvp.Value.CmpList())
                {
                    CheckSendStillBootingRpc();
                    IComponent comp = entity.Cmp(cmpTemplate.ComponentType);
                    // Components that were not added (for example NoDynamicAdd types) are skipped
                    // instead of applied.
                    if (comp == null)
                    {
                        continue;
                    }
                    cmpTemplate.ApplySaveGame(comp, context);
                }
            }
        }

        /// <summary>
        /// Runs the end-create passes over all active entities in entity-priority order: first
        /// DoEndCreate for every entity, then DoEndCreateLate for every entity, setting lifetimes
        /// to Active along the way.
        /// </summary>
        void DoAllEndCreates(Boolean isNewCreated)
        {
            Entity[] entitys = (from entity in objects.Values orderby entity.GetEntityPriority() select entity).ToArray();

            HashSet<Int32> handledChilds = new HashSet<Int32>();
            foreach (Entity entity in entitys)
            {
                CheckSendStillBootingRpc();

                // When loading, each entity's children are handled right before the entity itself,
                // and the set ensures each entity is handled once. An entity already handled as a
                // child is skipped when the outer loop reaches it. Example: parent P with child C,
                // and C sorted first: C is handled alone; when P comes, C is not repeated.
                if (!isNewCreated)
                {
                    if (handledChilds.Add(entity.Id))
                    {
                        foreach (Entity sub in entity.AllChilds)
                        {
                            if (handledChilds.Add(sub.Id))
                            {
                                LoggingBase<IComponent>.EntityInfo(sub, "World.DoAllEndCreates");
                                DoEndCreate(sub, sub.CmpList(), isNewCreated);
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                LoggingBase<IComponent>.EntityInfo(entity, "World.DoAllEndCreates");
                DoEndCreate(entity, entity.CmpList(), isNewCreated);
                if (entity.Lifetime == Entity.LifetimeEn.EndCreate)
                {
                    entity.Lifetime = Entity.LifetimeEn.Active;
                }

            }
            // The late pass starts only after every entity has had its normal end-create, and also
            // turns child entities handled in the first loop into Active.
            foreach (Entity entity in entitys)
            {
                DoEndCreateLate(entity, entity.CmpList(), isNewCreated);
                if (entity.Lifetime == Entity.LifetimeEn.EndCreate)
                {
                    entity.Lifetime = Entity.LifetimeEn.Active;
                }
            }
        }

        /// <summary>
        /// When the scene lets human players pick any faction, a human-owned scene throne room or
        /// player template is swapped for the template named after the player's faction plus
        /// "ThroneRoom" or "Player". The original is added to proxyTemplates so FillEntities can
        /// copy its scene values onto the new entity. Otherwise the template is returned unchanged.
        /// </summary>
        EntityTemplate CheckProxyTemplate(EntityTemplate template, List<EntityTemplate> proxyTemplates)
        {
            EntityTemplate result = template;
            SceneInfo currentSceneType = NetworkServer.Instance.CurrentScene;
            if(currentSceneType.ForceFaction == PlayerFaction.Random)
            {
                LoggingBase<IComponent>.Fail("PlayerFaction.Random not implemented...");
            }
            else if (NetworkServer.Instance.CurrentScene.ForceFaction == PlayerFaction.Any && template.IsSceneTemplate && template.Owner.IsHuman())
            {
                OwnerEn owner = template.Owner;
                Player player = NetworkServer.Instance.GetPlayer(owner);
                if (player == null)
                {
                    // Without a connected player for this owner the original template is kept and
                    // nothing is recorded as a proxy.
                    return template;
                }
                if (template.Has<ThroneRoom>())
                {
                    proxyTemplates.Add(template);
                    result = EntityFactory.Instance.GetEntityTemplate(player.Faction + "ThroneRoom");
                    LoggingBase<IComponent>.Assert(result != null && result.IsActive, "Could not find (active) template [{0}ThroneRoom] for proxy template [{1}] (owner: {2}; result: {3})", player.Faction, template, owner, result);
                }
                else if (template.Has<PlayerStats>())
                {
                    proxyTemplates.Add(template);
                    result = EntityFactory.Instance.GetEntityTemplate(player.Faction + "Player");
                    LoggingBase<IComponent>.Assert(result != null && result.IsActive, "Could not find (active) template [{0}Player] for proxy template [{1}] (owner: {2}; result: {3})", player.Faction, template, owner, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates one entity from a savegame block and records its child ids for AddChildren.
        /// </summary>
        void CreateSavegameEntity(Int32 entityId, Block block, SerializationContext context, Dictionary<Entity, Int32[]> children, Dictionary<Int32, EntityTemplate> sceneTemplates, List<EntityTemplate> proxyTemplates)
        {
            // Id 1 is the already existing world entity; it is only registered as active and its
            // children recorded.
            if (entityId == 1)
            { //The World-Entity; special block which is handled earlier...
                var world = ((IComponent)World.Instance).Entity;
                RegisterEntity(world, true);
                Int32[] childs = Factory<Int32[]>.Instance.DeserializeBlock(block.FindChild("Childs"), null, context);
                if (childs != null)
                {
                    children[world] = childs;
                }
                return;
            }
            var entityFactory = (EntityFactory)EntityFactory.Instance;
            EntityTemplate template = null;
            // Ids found in the scene templates use the (possibly proxied) scene template; the name
            // stored in the block must match it.
            if (sceneTemplates.TryGetValue(entityId, out template))
            {
                template = CheckProxyTemplate(template, proxyTemplates);
                LoggingBase<IComponent>.Assert(entityId < 100000);
                LoggingBase<IComponent>.Assert(template != null, "Savegame has a reference to an unknown map entityID: {0}", entityId);
                if (template != null)
                {
                    var cmpBlock = block.FindChild("Template");
                    LoggingBase<IComponent>.Assert(template.Name == cmpBlock.Value, "Entity [{0}] in savegame has another template name than in saved map: \"{1}\" != \"{2}\"", entityId, template.Name, cmpBlock.Value);
                }
                
            }
            else
            {
                // Other ids are dynamic entities: with no Template block an empty dynamic template
                // is used, otherwise the template is looked up by the saved name.
                var cmpBlock = block.FindChild("Template"); 
                if (!cmpBlock.IsValid)
                {
                    template = EntityTemplate.CreateEmptyDynamic();
                }
                else
                {
                    LoggingBase<IComponent>.Assert(!cmpBlock.IsNullOrEmpty && cmpBlock.IsSimple, "Unknown Template block format");
                    LoggingBase<IComponent>.Assert(!String.IsNullOrEmpty(cmpBlock.Value), "Template is null/empty: {0}", entityId);
                    template = entityFactory.GetEntityTemplate(cmpBlock.Value);
                }                
            }
            if (template != null)
            {                
                int serOwner;
                OwnerEn owner = template.Owner;
                // A parsable __Owner value overrides the template's owner; for example "3" becomes
                // (OwnerEn)3.
                if (int.TryParse(block.FindChild("__Owner").Value, out serOwner))
                {
                    owner = (OwnerEn)(byte)serOwner;
                }

                Entity entity = entityFactory.CreateRawEntity(entityId, template, from c in template.CmpList() select c.ComponentType, true, owner);
                RegisterEntity(entity, template.IsActive);
                Int32[] childs = Factory<Int32[]>.Instance.DeserializeBlock(block.FindChild("Childs"), null, context);
                if (childs != null)
                {
                    children[entity] = childs;
                }
            }
        }

        /// <summary>
        /// Sends a loading-progress notification at most once per second unless forced. Example:
        /// after a send at time t, a call at t+0.5s does nothing and a call at t+1.2s sends and
        /// resets the timer.
        /// </summary>
        void CheckSendStillBootingRpc(Boolean forceSendNow = false)
        {
            if(forceSendNow || (DateTime.UtcNow - lastSentStillBootingRpc).TotalMilliseconds > 1000.0)
            {
                lastSentStillBootingRpc = DateTime.UtcNow;
                RLoadingManager.OnServerBootingProgress(NetworkServer.Instance.ServerState);
            }
        }

        /// <summary>
        /// Builds the whole world. Without a savegame path it creates an entity for each scene
        /// template; with one it rebuilds the entities from the savegame blocks. Both paths finish
        /// with FillEntities and DoAllEndCreates.
        /// </summary>
        public void CreateAll(Dictionary<Int32, EntityTemplate> sceneTemplates, TemplateInitializer ti, String savegamePath)
        {
            CheckSendStillBootingRpc(true);
            List<EntityTemplate> proxyTemplates = new List<EntityTemplate>();
            if (String.IsNullOrEmpty(savegamePath))
            {
                var entityFactory = (EntityFactory)EntityFactory.Instance;
                foreach (var kvp in sceneTemplates)
                {
                    Entity e = null;
                    // Scene id 1 maps to the existing world entity instead of a new raw entity.
                    if(kvp.Key == 1)
                    {
                        e = ((IComponent)World.Instance).Entity;
                    }
                    else
                    {
                        EntityTemplate template = CheckProxyTemplate(kvp.Value, proxyTemplates);
                        // The owner and active flag come from the scene template, even when a
                        // proxy template supplies the components.
                        e = entityFactory.CreateRawEntity(kvp.Key, template, template.CmpList().Select(c => c.ComponentType), true, kvp.Value.Owner);
                    }
                    
                    RegisterEntity(e, kvp.Value.IsActive);
                }
                FillEntities(proxyTemplates);     
                DoAllEndCreates(true);
            }
            else
            {
                Block clientBlock = Block.Empty;
                var context = new SerializationContext();
                var loadedTemplates = new Dictionary<Int32, EntityTemplate>();
                var children = new Dictionary<Entity, Int32[]>();
                var onlyOnceChildEntities = new List<Int32>();


                using (StreamReader sr = new StreamReader(Utils.GetSavegameStream(savegamePath, false)))
                {
                    BlockParser blockParser = new BlockParser(sr);
                    foreach (Block block in blockParser.ParseChildren())
                    {
                        CheckSendStillBootingRpc();

                        // Header is skipped and SavedClientData is kept until the end; every other
                        // block describes one entity.
                        if (block.Name == "Header")
                        {
                            continue;
                        }
                        if (block.Name == "SavedClientData")
                        {
                            clientBlock = block;
                            continue;
                        }

                        Int32 entityId = EntitySerializer.ParseEntityId(block.Name);
                        LoggingBase<IComponent>.Assert(entityId != 0, "entityID is zero or not parsable: {0}", block);
                        if (entityId == 0)
                        {
                            continue;
                        }
                        EntityTemplate loadedTemplate = ti.CreateTemplate(block);
                        // Dictionary.Add throws if the stream holds two blocks with the same
                        // entity id.
                        loadedTemplates.Add(entityId, loadedTemplate);

                        CreateSavegameEntity(entityId, block, context, children, sceneTemplates, proxyTemplates);
                      

                        Boolean childOnlyOnce = Factory<Boolean>.Instance.DeserializeBlock(block.FindChild("__OnlyOnceChild"), false, null); //HACK
                        if (childOnlyOnce)
                        {
                            onlyOnceChildEntities.Add(entityId);
                        }
                    }
                }

                // This order matters: every entity must exist before filling, AddChildren must
                // link children before DoAllEndCreates walks AllChilds, and components must exist
                // before saved state is applied.
                FillEntities(proxyTemplates);
                AddChildren(children);
                ApplySavegameChanges(loadedTemplates);



                // Marks entities flagged __OnlyOnceChild; each must carry a PrefabReference.
                foreach(Int32 id in onlyOnceChildEntities)
                {
                    Entity entity = Get(id, true);
                    PrefabReference pr = entity.Cmp<PrefabReference>();
                    LoggingBase<IComponent>.Assert(pr != null, "Entity [{0}] with ChildOnlyOnce == true doesn't have have a PrefabeReference component. If this can happen tell Rob, please...", id);
                    pr.OnlyOnceChild = true;
                }

                // After-load event registration and OnAfterSaveOrLoad(false) run only for active
                // entities, and before the end-create callbacks.
                foreach (var e in objects.Values)
                {
                    foreach(var icmp in e.CmpList<IComponentRegisterEventsAfterLoad>())
                    {
                        icmp.OnAfterLoadRegisterEvents();
                    }
                }
                foreach (var e in objects.Values)
                {
                    foreach (var icmp in e.CmpList<IComponentSaveCallback>())
                    {
                        icmp.OnAfterSaveOrLoad(false);
                    }
                }


                DoAllEndCreates(false);


                // Saved client data is applied last, after every entity has completed its
                // end-create passes.
                if (clientBlock.IsValid)
                {
                    SavedClientData scd = Factory<SavedClientData>.Instance.DeserializeBlock(clientBlock, default(SavedClientData), null);
                    RNetworkClient.ApplyClientData(scd);
                }
            }
            
          

        }
        #endregion

        #region RPC

        /// <summary>
        /// Spawns an entity from a template for the sending player at the given position and
        /// destroys it again if that position is not walkable.
        /// </summary>
        [RPCTarget]
        static void SpawnCheat(Player sendingPlayer, EntityTemplate template, Pos location)
        {
            Entity entity = World.BeginCreate(template);
            LoggingBase<IComponent>.Assert(entity != null, "SpawnCheat: Cannot create Entity of template: {0}", template == null ? "null" : template.ToString());
            if (entity == null)
            {
                return;
            }
            entity.Owner = sendingPlayer.Owner;
            entity.Location.Position = location;
            // The entity is completed before the walkability check, so its creation callbacks have
            // already run even if it is destroyed right after.
            World.EndCreate(entity);
            if (!entity.IsWalkable(location))
            {
                World.Destroy(entity);
            }
        }
        #endregion


        /// <summary>
        /// Reports the World creation priority, which places this component in the
        /// entity-construction ordering.
        /// </summary>
        public EntityCreationPriority EntityConstructionPriority
        {
            get { return EntityCreationPriority.World; }
        }
    }
}
