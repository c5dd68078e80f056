/*
 * Provides a static facade over the single IWorld, which _Bootstrap creates and _Shutdown clears;
 * every accessor in between forwards to it. _Bootstrap registers component types from all loaded
 * assemblies, builds entity templates from the boot blocks, instantiates the world entity from the
 * named template and wires up its main loop and animation data. _Shutdown destroys entities in
 * order of priority, destroys the world entity last, clears the instance and then runs
 * AfterServerShutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	/// <summary>
	/// The static interface to the world. This allows read access to all entities, as well as create and delete.
	/// Components are assumed to be separated from the entity, so all the related methods are separated from the
	/// entity access. Within all the method an interface implementation is used to allow a more testing friendly approach.
	/// </summary>
	public static class World
	{
		/// <summary>
		/// Set at the start of _Shutdown and never reset here. It is volatile so that reads on
		/// other threads see the new value.
		/// </summary>
		public static volatile bool IsShuttingDown;

		public static IWorld Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Builds a new registrar on every read, with a null sender and the event name as key.
		/// </summary>
		public static EventRegistrar<EventManager.SenderOnly<Entity>, Entity> OnEntityCreated { get { return new EventRegistrar<EventManager.SenderOnly<Entity>, Entity>(null, "OnEntityCreated"); } }

		public static Entity Get(int id)
		{
			return Get(id, false);
		}

		public static Entity Get(int id, bool includeInactive)
		{
			return Instance.Get(id, includeInactive);
		}

		public static IEnumerable<Entity> All
		{
			get { return Instance.All; }
		}

		public static T Cmp<T>()
		{
			return (T)(object)Cmp(typeof (T));
		}

		public static T Cmp<T>(OwnerEn owner)
		{
			return (T)(object)Cmp(typeof (T), owner);
		}

		public static IComponent Cmp(Type type)
		{
			// Returns the first matching component, or null when the list is empty.
			return Instance.CmpList(type).FirstOrDefault();
		}

		public static IComponent Cmp(Type type, OwnerEn owner)
		{
			return Instance.CmpList(type, owner).FirstOrDefault();
		}

		public static IEnumerable<T> CmpList<T>()
		{
			return Instance.CmpList<T>();
		}

		public static IEnumerable<IComponent> CmpList(Type type)
		{
			return Instance.CmpList(type);
		}

		public static IEnumerable<T> CmpList<T>(OwnerEn owner)
		{
			return Instance.CmpList<T>(owner);
		}

		public static IEnumerable<IComponent> CmpList(Type type, OwnerEn owner)
		{
			return Instance.CmpList(type, owner);
		}

		public static Entity BeginCreate(EntityTemplate template)
		{
			return Instance.BeginCreate(template);
		}

		public static Entity BeginCreate(Type componentType, params Type[] additionalComponents)
		{
			return Instance.BeginCreate(componentType, additionalComponents);
		}

		public static void EndCreate(Entity entity)
		{
			Instance.EndCreate(entity);
		}

		/// <summary>
		/// Destroys the given entity.
		/// </summary>
		public static void Destroy(Entity entity)
		{
			Instance.Destroy(entity);
		}

		/// <summary>
		/// Schedules the given entity to be destroyed with the next frame.
		/// </summary>
		public static void DestroyNextFrame(Entity entity)
		{
			Instance.DestroyNextFrame(entity);
		}

		/// <summary>
		/// Destroys the given components entity.
		/// </summary>
		public static void Destroy(IComponent component)
		{
			// A null component passes a null entity on to Instance.Destroy.
			Instance.Destroy(component == null ? null : component.Entity);
		}

		public static void ActivateEntity(Entity entity)
		{
			Instance.ActivateEntity(entity);
		}


		static IWorld instance;
		public static Action AfterServerShutdown;

		public static bool _editorShutdown = false;

		public static void _Bootstrap(BootServerParameter bootParameters, IEnumerable<Block> componentDefaults, out TemplateInitializer ti)
		{
			ProfilerShared.Start(ProfilerType.BootServer, "World._Bootstrap()");

			// A fresh TypeManager replaces any previous one before the component types are
			// scanned.
			TypeManager.Instance = new TypeManager();

			var entityFactory = new EntityFactory();

			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types = null;
				try
				{
					types = assembly.GetTypes();
				}
				catch (Exception ex)
				{
					// An assembly whose types cannot be loaded is logged and skipped, and booting
					// continues with the remaining assemblies.
					LoggingBase<IComponent>.Warn("Could not load types from {0}\n{1}", assembly.ManifestModule.Name, ex);
					continue;
				}
				foreach (var type in types)
				{
					entityFactory.InitComponent(type);
				}
			}

			ti = new TemplateInitializer(componentDefaults);

			foreach (var block in bootParameters.allTemplateBlocks)
			{
				ti.AddBlock(block);
			}

			// Every block is added before Run produces the templates, and entity templates are
			// registered before the component default templates.
			foreach (var template in ti.Run())
			{
				entityFactory.RegisterEntityTemplate(template);
			}

			foreach (var pair in ti.GetComponentDefaultTemplates())
			{
				entityFactory.RegisterComponentDefaultTemplate(pair.First, pair.Second);
			}

			var wTemplate = entityFactory.GetEntityTemplate(bootParameters.worldTemplateName);

			var worldImpl = entityFactory.CreateInstanceFromTemplate(wTemplate, 1).Cmp<WorldImpl>();

			LoggingBase<IComponent>.Assert(worldImpl != null, "Could not create world");
			LoggingBase<IComponent>.Assert(worldImpl.Entity != null, "World entity is null");

			// instance is assigned only after both asserts, so Instance stays null until the world
			// entity exists with its WorldImpl component.
			instance = worldImpl;

			AI._SetMainLoop(worldImpl.Entity.Cmp<ServerMainLoop>());

			var animData = worldImpl.Entity.Cmp<ServerAnimationData>();
			// Animation assignments are copied only when the world entity carries a
			// ServerAnimationData component.
			if (animData != null)
			{
				animData.data = bootParameters.allAnimationAssignments.ToArray();
			}

			ProfilerShared.Stop(ProfilerType.BootServer, "World._Bootstrap()");
		}

		public static void _Shutdown()
		{
			IsShuttingDown = true;
			var world = ((WorldImpl) Instance).Entity;
			// ToArray takes a snapshot of the ordered entities, so destroying them does not change
			// the sequence being walked.
			var toDestroy = All.OrderBy((e) => e.GetEntityPriority()).ToArray();

			// In an editor shutdown no entity is destroyed; only the reference is cleared and the
			// callback runs.
			if (!_editorShutdown)
			{
				// Walking backwards destroys the highest-priority entities first; for example,
				// priorities 1, 5 and 9 are destroyed in the order 9, 5, 1. The world entity and
				// entities that are already invalid are skipped.
				for (var i = toDestroy.Length - 1; i >= 0; --i)
				{
					if (toDestroy[i] != world && toDestroy[i].Valid)
					{
						try
						{
							Destroy(toDestroy[i]);
						}
						catch (Exception ex)
						{
							// The failure is logged so that the remaining entities are still
							// destroyed.
							LoggingBase<IComponent>.Error(ex);
						}
					}
				}

				// The world entity goes last and is destroyed directly through instance.
				instance.Destroy(world);
			}

			instance = null;

			// Runs after instance is cleared, so the callback sees no world.
			if (AfterServerShutdown != null)
			{
				AfterServerShutdown();
			}
		}
	}
}
