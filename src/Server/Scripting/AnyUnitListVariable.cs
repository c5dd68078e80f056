/*
 * Presents every unit in the world as a read-only entity list for scripts. Rather than reading a
 * stored list or a container slot, both enumerations walk World.CmpList<Unit>() on each call, so
 * the result matches the units present while iterating. Adding, removing and registering for
 * list-change events are overridden to log instead, as there is no stored list for them to change.
 */
namespace Seltalia.Server.Scripting
{
	using System.Collections;
	using System.Collections.Generic;
	using Shared;

	public class AnyUnitListVariable : EntityListVariable
	{
		public AnyUnitListVariable(string name, List<Entity> value)
			: base(name, null)
		{
		}

		public override IScriptVariable Clone()
		{
			return new AnyUnitListVariable(this.Name, this.Value);
		}
	
		public override EventRegistrar<EntityListVariable.EntityListChangedFn, Entity, bool> EntityListChanged(ScriptVariableContainer container)
		{
			// The registrar of this instance is still returned so callers get a value, but the
			// assert flags the call, because the AddEntity and RemoveEntity overrides below never
			// raise it.
			LoggingBase.Assert(false, "Never register EntityListChanged event on an AnyUnitListVariable, it wont be risen anytime - use static Unit.Cretaed/Destroyed event instead! Script: {0}", container.Parent);
				return this.EntityListChangedInternal;
		}

		public override void AddEntity(ScriptVariableContainer container, Entity entity)
		{
			LoggingBase.Warn("Cannot call AddEntity on an AnyUnitListVariable in script '{0}'", container.Parent);
		}

		public override void RemoveEntity(ScriptVariableContainer container, Entity entity)
		{
			LoggingBase.Warn("Cannot call RemoveEntity on an AnyUnitListVariable in script '{0}'", container.Parent);
		}

		public override IEnumerable<Entity> GetEntityList(ScriptVariableContainer container)
		{
			// Lazy: units are read only as the caller iterates, and each yields its owning entity.
			foreach (var unit in World.CmpList<Unit>())
			{
				LoggingBase.Assert(unit.Entity.IsInitialized(unit), "Uninitialized unit.... here? -> call sam");
				yield return unit.Entity;
			}
		}

		public override IEnumerable<T> GetCmpList<T>(ScriptVariableContainer container)
		{
			foreach (var unit in World.CmpList<Unit>())
			{
				LoggingBase.Assert(unit.Entity.IsInitialized(unit), "Uninitialized unit.... here? -> call sam");
				yield return unit.Entity.Cmp<T>();
			}
		}
	}
}
