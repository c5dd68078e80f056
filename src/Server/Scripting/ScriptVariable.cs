namespace Seltalia.Server.Scripting
{
	using System;
	using SeltaliaAsync.Evil;
	using Shared;

	/// <summary>
	/// Base for typed variables. An empty or null Name makes the variable a constant that holds its
	/// own Value; a named one is a reference resolved through a container.
	/// </summary>
	public abstract class ScriptVariable<T> : IScriptVariable
	{
		[Persist]
		protected String Name;
		[Persist]
		protected T Value;

		#region IScriptVariable Implementation

		public abstract IScriptVariable Clone();
		#endregion

		protected ScriptVariable(String name, T value)
		{
			this.Name = name;
			this.Value = value;
		}

		public Boolean IsConstant
		{
			get { return String.IsNullOrEmpty(this.Name); }
		}

		/// <summary>
		/// Returns the name of this variable. It is *NOT* the value of the name variable!
		/// </summary>
		public String GetName()
		{
			return this.Name;
		}

		/// <summary>
		/// Converts an entity to an value of the type contained in this variable
		/// </summary>
		public virtual T FromEntity(Entity entity)
		{
			// Only component types convert generically; any other type warns and yields
			// default(T).
			if (typeof(IComponent).IsAssignableFrom(typeof(T)))
			{
				return entity.Cmp<T>();
			}
			LoggingBase.Warn("Could not convert entity '{0}' into type '{1}' in script variable '{2}'", entity, this.GetValueType().Name, this);
			return default(T);
		}

		/// <summary>
		/// Returns the value of this variable. But, if this is a variable holder, it doesn't look up the variable-container first! It just returns `this.value`
		/// </summary>
		public T GetRawValue()
		{
			// Asserts the variable is named, but the stored value is returned either way.
			LoggingBase.Assert(!this.IsConstant);
			return this.Value;
		}

		public T GetValue(ScriptActivity activity)
		{
			return this.GetValue(activity.VariableContainer);
		}

		public T GetValue(ScriptVariableContainer container)
		{
			if (this.IsConstant)
			{
				return this.Value;
			}
			else if (this.Name != null && (this.Name == "ScriptEntity" || this.Name.StartsWith("Child: ")))
			{
				var relativeEntity = (this.Name != "ScriptEntity") ? container.Parent.Entity.Child(this.Name.Substring("Child: ".Length)) : container.Parent.Entity;
				if (relativeEntity == null)
				{
					LoggingBase.Warn(container.Parent, "Could not find relative variable '{0}'", this);
					return default(T);
				}
				else
				{
					return this.FromEntity(relativeEntity);
				}
			}
			else
			{
				var variable = container.GetScriptVariable(this);
				// An unresolved name reads as default(T), so a missing variable is
				// indistinguishable from a zero, false or null value.
				return variable != null ? variable.Value : default(T);
			}
		}

		public Type GetValueType()
		{
			return typeof(T);
		}

		public void SetValue(ScriptActivity activity, T value)
		{
			this.SetValue(activity.VariableContainer, value);
		}

		public void SetValue(ScriptVariableContainer container, T value)
		{
			// Constants are read-only; writes are only logged.
			if (this.IsConstant)
			{
				LoggingBase.Warn(container.Parent, "Cannot call SetValue on a const ScriptVariable '{0}' in script '{1}' ", this.Name, container.Parent);
				return;
			}

			// Writes to the variable found in the container, never to this instance unless it is
			// the one stored there.
			var variable = container.GetScriptVariable(this);
			if (variable != null)
			{
				variable.Value = value;
			}
		}

		public override String ToString()
		{
			return GetType().Name + (!this.IsConstant ? ("Variable '" + this.Name + "'") : (": Constant '" + this.Value + "'"));
		}
	}
}
