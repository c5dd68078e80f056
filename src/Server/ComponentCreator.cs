/*
 * Orders components by construction priority and builds per-type factories that create a component
 * bound to an entity. ComponentComparer sorts ascending or descending by priority depending on its
 * mode, and falls back to the component name. ComponentCreator keeps a dictionary from type to
 * callback. For each type, RegisterCreateCallback(Type) tries three sources in turn: a public
 * static CreateComponent method, then a constructor taking an Entity, then a parameterless
 * constructor plus an Entity property setter. CreateComponentDefaults serializes a fresh instance
 * of each concrete, non-generic component type and keys the result by component name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server {
    #region ComponentComperator
    /// <summary>
    /// Used to compare Component, for example when removing components (destroy) we usually destroy reverse priority order
    /// </summary>
    public class ComponentComparer : IComparer<IComponent> {
        /// <summary>
        /// Holds 1 for CREATION and -1 for DESTRUCTION; Compare multiplies the priority comparison
        /// by it to flip the order.
        /// </summary>
        private int modeFactor;
        public enum CompareMode {
            /// <summary>Sorts components in ascending priority</summary>
            CREATION,
            /// <summary>Sorts components in descending according to priority</summary>
            DESTRUCTION
        }

        public ComponentComparer(CompareMode mode) {
            modeFactor = mode == CompareMode.CREATION ? 1 : -1;
        }

        /// <summary>
        /// Components without IComponentPriorized count as priority 0. In DESTRUCTION mode,
        /// priorities 2 and 5 give 2.CompareTo(5) = -1, times -1 = 1, so the priority-5 component
        /// sorts first. Equal priorities are compared by name without modeFactor, so ties stay in
        /// ascending name order in both modes.
        /// </summary>
        public int Compare(IComponent x, IComponent y) {
            int a = x is IComponentPriorized ? (int)((IComponentPriorized)x).ConstructionPriority : 0;
            int b = y is IComponentPriorized ? (int)((IComponentPriorized)y).ConstructionPriority : 0;
            if (a != b) {
                return a.CompareTo(b) * modeFactor;
            }
            return (x.GetComponentName().CompareTo(y.GetComponentName()));
        }

        /// <summary>
        /// Returns the negated priority, so an ascending sort on this key yields destruction order;
        /// non-prioritized components give 0.
        /// </summary>
        public static int GetComponentPriorityDestruction(IComponent c) {
            return c is IComponentPriorized ? -(int)((IComponentPriorized)c).ConstructionPriority : 0;
        }

        public static int GetComponentPriority(IComponent c) {
            return c is IComponentPriorized ? (int)((IComponentPriorized)c).ConstructionPriority : 0;
        }
    }
    #endregion

    #region ComponentCreator
    public class ComponentCreator : ICreateCallbackManager {
        private Dictionary<Type, CreateComponentCallback> componentCreateCallbacks = new Dictionary<Type, CreateComponentCallback>();

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a type that was never registered.
        /// </summary>
        public CreateComponentCallback GetCreateCallback(Type type) {
            return componentCreateCallbacks[type];
        }

        /// <summary>
        /// Serves as the generic target for MakeGenericMethod below, turning a runtime Type into a
        /// Func&lt;IComponent&gt; that calls new T().
        /// </summary>
        private static IComponent CreateByDefaultConstructor<T>() where T : IComponent, new() {
            return new T();
        }

        /// <summary>
        /// Returns null when the type has no public parameterless constructor or when no type up to
        /// object declares an Entity property with a getter-visible setter. GetSetMethod(true) also
        /// accepts a non-public setter. If a property is found without a setter, the loop keeps
        /// searching base types.
        /// </summary>
        private CreateComponentCallback GetCallbackFromEntitySetter(Type type) {
            var ctor = type.GetConstructor(Type.EmptyTypes);
            if (ctor == null)
                return null;

            System.Reflection.MethodInfo propertySetMethod = null;
            for (Type t = type; propertySetMethod == null && t != typeof(object); t = t.BaseType) {
                var p = t.GetProperty("Entity", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (p != null)
                    propertySetMethod = (System.Reflection.MethodInfo)p.GetSetMethod(true);
            }
            if (propertySetMethod == null)
                return null;

            var method = this.GetType().GetMethod("CreateByDefaultConstructor", 
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var emptyComponent = (Func<IComponent>)Delegate.CreateDelegate(typeof(Func<IComponent>), 
                method.MakeGenericMethod(type));

            // Each call creates an empty component, then assigns the entity through a reflection
            // Invoke of the setter.
            return (go) => {
                IComponent component = emptyComponent();
                propertySetMethod.Invoke(component, new object[] { go });
                return component;
            };
        }

        /// <summary>
        /// Compiles IL that loads the Entity argument, calls the matching constructor and returns
        /// the new object, so later calls avoid reflection. It returns null when no public
        /// constructor takes an Entity.
        /// </summary>
        private CreateComponentCallback GetCallbackFromConstructor(Type type) {
            var ctor = type.GetConstructor(new[] { typeof(Entity) });
            if (ctor == null)
                return null;

            var dm = new System.Reflection.Emit.DynamicMethod("CreateComponent", typeof(IComponent), new[] { typeof(Entity) }, type);
            var il = dm.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
            il.Emit(System.Reflection.Emit.OpCodes.Newobj, ctor);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);

            return (CreateComponentCallback)dm.CreateDelegate(typeof(CreateComponentCallback));
        }

        /// <summary>
        /// Looks only for a public static method named CreateComponent. CreateDelegate throws if
        /// its signature does not match CreateComponentCallback.
        /// </summary>
        private CreateComponentCallback GetCallbackFromCreateComponentStaticFunction(Type type) {
            var method = type.GetMethod("CreateComponent",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            if (method != null) {
                return (CreateComponentCallback)Delegate.CreateDelegate(typeof(CreateComponentCallback), method);
            }
            return null;
        }

        /// <summary>
        /// Both conditions are only asserted; if execution continues, Dictionary.Add still throws
        /// ArgumentException for a type already present.
        /// </summary>
        public void RegisterCreateCallback(Type type, CreateComponentCallback createComponentCallback) {
            LoggingBase<IComponent>.Assert(!componentCreateCallbacks.ContainsKey(type), "Trying to register a component callback routine twice at the object factory.");
            LoggingBase<IComponent>.Assert(createComponentCallback != null, "Trying to register an invalid component callback routine at the object factory.");
            componentCreateCallbacks.Add(type, createComponentCallback);
        }

        /// <summary>
        /// The sources are tried in a fixed order: a static CreateComponent method wins over an
        /// Entity constructor, which wins over the setter approach.
        /// </summary>
        public void RegisterCreateCallback(Type type) {
            CreateComponentCallback callback = null;
            if (callback == null)
                callback = GetCallbackFromCreateComponentStaticFunction(type);
            if (callback == null)
                callback = GetCallbackFromConstructor(type);
            if (callback == null)
                callback = GetCallbackFromEntitySetter(type);
            LoggingBase<IComponent>.Assert(callback != null, "Can't initialize Component '{0}' with a Entity.", type.FullName);
            RegisterCreateCallback(type, callback);
        }

        /// <summary>
        /// Produces one serialized default Block for each concrete component type, keyed by
        /// GetComponentName().
        /// </summary>
        public static Dictionary<string, Block> CreateComponentDefaults() {
            ProfilerShared.Start(ProfilerType.BootServer, "CreateComponentDefaults()");
            var d = new Dictionary<string, Block>();
            var types = TypeUtils.AllSubTypes(typeof(IComponent));
            foreach (var t in types) {
                // Activator.CreateInstance cannot build abstract or open generic types, so these
                // are skipped.
                if (t.IsAbstract || t.IsGenericType)
                    continue;

                // The same context is used for both passes: the first serialization's output is
                // discarded and only primes ctx before SecondRun.
                var ctx = new SerializationContext();
                Serialization.ComponentCompleteSerializeManager.Instance.SerializeBlockComplete((IComponent)Activator.CreateInstance(t), null, ctx, false);
                // This is a load order list created to prevent errors in default components, which would have
                // invalid reference handles caused by the order reference objects were serialized in.
                // Such "default components" stem from attributes in the class using values refering to
                // other Entities.
                ctx.RefAwareness.SecondRun();
                // Activator.CreateInstance needs a public parameterless constructor and throws
                // MissingMethodException for types without one.
                var serializedBlock = Serialization.ComponentCompleteSerializeManager.Instance.SerializeBlockComplete((IComponent)Activator.CreateInstance(t), null, ctx, false);
                // Dictionary.Add throws if two types report the same component name.
                d.Add(t.GetComponentName(), serializedBlock.Named(t.GetComponentName()));
            }
            ProfilerShared.Stop(ProfilerType.BootServer, "CreateComponentDefaults()");
            return d;
        }
    }
    #endregion
}
