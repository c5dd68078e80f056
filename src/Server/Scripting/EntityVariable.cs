namespace Seltalia.Server.Scripting
{
	using Shared;

	[ScriptVariableConvertibleFromEntity]
	public class EntityVariable : ScriptVariable<Entity>
	{
		public EntityVariable(string name, Entity value)
			: base(name, value)
		{
		}

		public override IScriptVariable Clone()
		{
			return new EntityVariable(this.Name, this.Value);
		}

		public override Entity FromEntity(Entity entity)
		{
			return entity;
		}

		/// <summary>
		/// Returns default(T) unless the resolved entity passes IsValid.
		/// </summary>
		public T GetCmp<T>(ScriptActivity activity) where T : IComponent
		{
			return this.GetCmp<T>(activity.VariableContainer);
		}

		/// <summary>
		/// Unlike Cmp, this checks IsValid instead of null and lifetime.
		/// </summary>
		public T GetCmp<T>(ScriptVariableContainer container) where T : IComponent
		{
			var entity = this.GetValue(container);
			return entity.IsValid() ? entity.Cmp<T>() : default(T);
		}

		// Returns default(T) if:
		// - The Entity is null
		// - The Entity's Lifetime is Dispose or Destroyed
		public T Cmp<T>(ScriptVariableContainer container) where T : IComponent
		{
			var entity = this.GetValue(container);
			// Relies on Lifetime ordering, so states before Dispose count as alive.
			return (entity != null && entity.Lifetime < Entity.LifetimeEn.Dispose) ? entity.Cmp<T>() : default(T);
		}
	}
}
