/*
 * Script variable holding a list of entities, whose operations resolve the live list through a
 * ScriptVariableContainer before reading or changing it. Each overload taking a ScriptActivity
 * only forwards its VariableContainer. AddEntity and RemoveEntity find the container's variable of
 * the same name, change that variable's list and raise its EntityListChanged registrar with the
 * entity and true or false. The enumerations read the value through GetValue and yield nothing
 * when it is null. Constant variables, which have no name, refuse changes with a warning.
 */
namespace Seltalia.Server.Scripting
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Shared;

	[ScriptVariableConvertibleFromEntity]
	public class EntityListVariable : ScriptVariable<List<Entity>>, IValidatableObject
	{
		/// <summary>
		/// Copies the given list so this variable never shares the caller's list, and Clone relies
		/// on this to give each copy its own; a null list stays null.
		/// </summary>
		public EntityListVariable(String name, List<Entity> value)
			: base(name, (value != null) ? new List<Entity>(value) : null)
		{
		}

		public override IScriptVariable Clone()
		{
			return new EntityListVariable(this.Name, this.Value);
		}

		/// <summary>
		/// Wraps one entity in a new single-item list, e.g. entity E gives [E].
		/// </summary>
		public override List<Entity> FromEntity(Entity entity)
		{
			var entityList = new List<Entity>();
			entityList.Add(entity);
			return entityList;
		}

		#region Trigger Events
		public delegate void EntityListChangedFn(Entity entity, Boolean added);

		/// <summary>
		/// Builds a new registrar from this instance and the event name on each get.
		/// </summary>
		protected EventRegistrar<EntityListChangedFn, Entity, Boolean> EntityListChangedInternal
		{
			get { return new EventRegistrar<EntityListChangedFn, Entity, Boolean>(this, "EntityListChanged"); }
		}

		/// <summary>
		/// Registers an Event manager to the variable which will be fired if an entity in the list changes using AddEntity/RemoveEntity
		/// </summary>
		public EventRegistrar<EntityListChangedFn, Entity, Boolean> EntityListChanged(ScriptActivity activity)
		{
			return this.EntityListChanged(activity.VariableContainer);
		}

		public virtual EventRegistrar<EntityListChangedFn, Entity, Boolean> EntityListChanged(ScriptVariableContainer container)
		{
			LoggingBase.Assert(!this.IsConstant, "Why would you register a EntityListChanged event on a constant entity list? Stop it!");
			// A constant list has no container slot to look up, so the registrar of this instance
			// is used.
			if (this.IsConstant)
			{
				return this.EntityListChangedInternal;
			}
			else
			{
				var variable = (EntityListVariable) container.GetScriptVariable(this);
				// Handlers attach to the container's resolved variable, the same one AddEntity and
				// RemoveEntity raise on; this instance is used only when the lookup returns null.
				return (variable != null) ? variable.EntityListChangedInternal : this.EntityListChangedInternal;
			}
		}
		#endregion

		public void AddEntity(ScriptActivity activity, Entity entity)
		{
			this.AddEntity(activity.VariableContainer, entity);
		}

		public virtual void AddEntity(ScriptVariableContainer container, Entity entity)
		{
			if (this.IsConstant)
			{
				LoggingBase.Warn("Cannot call AddEntity on a const ScriptVariable '{0}' in script '{1}'", this.Name, container.Parent);
				return;
			}

			var variable = (EntityListVariable)container.GetScriptVariable(this);
			if (variable != null)
			{
				// The list is changed before the event is raised, so handlers see the updated
				// list.
				variable.Value.Add(entity);
				// Trigger the Event
				variable.EntityListChangedInternal.Raise(entity, true);
			}
		}

		public void RemoveEntity(ScriptActivity activity, Entity entity)
		{
			this.RemoveEntity(activity.VariableContainer, entity);
		}

		public virtual void RemoveEntity(ScriptVariableContainer container, Entity entity)
		{
			if (this.IsConstant)
			{
				LoggingBase.Warn("Cannot call RemoveEntity on a const ScriptVariable '{0}' in script '{1}'", this.Name, container.Parent);
				return;
			}

			var variable = (EntityListVariable)container.GetScriptVariable(this);
			if (variable != null)
			{
				// List.Remove drops only the first matching entry and leaves the list unchanged
				// when the entity is absent; the event is raised with false either way.
				variable.Value.Remove(entity);
				// Trigger the Event
				variable.EntityListChangedInternal.Raise(entity, false);
			}
		}

		public IEnumerable<Entity> GetEntityList(ScriptActivity activity)
		{
			return this.GetEntityList(activity.VariableContainer);
		}

		public virtual IEnumerable<Entity> GetEntityList(ScriptVariableContainer container)
		{
			var entities = this.GetValue(container);
			if (entities != null)
			{
				foreach (var entity in entities)
				{
					yield return entity;
				}
			}
		}

		public IEnumerable<T> GetCmpList<T>(ScriptActivity activity) where T : IComponent
		{
			return this.GetCmpList<T>(activity.VariableContainer);
		}

		public virtual IEnumerable<T> GetCmpList<T>(ScriptVariableContainer container) where T : IComponent
		{
			var entities = this.GetValue(container);
			if (entities != null)
			{
				foreach (var entity in entities)
				{
					// Each entity's component is looked up only as the caller iterates.
					yield return entity.Cmp<T>();
				}
			}
		}
	}
}
