/*
 * Resolves script variables by name for one script, searching trigger variables, then local
 * variables, then the global table taken from the world's ScriptManager. The first name match in
 * that order wins, so a trigger variable hides a local or global of the same name; a match of the
 * wrong type is warned about and treated as missing. The copy constructor shares the trigger array
 * and global table but clones each local, so changes to locals in one copy do not reach the other.
 */
namespace Seltalia.Server.Scripting
{
	using System.Collections.Generic;

	public class ScriptVariableContainer
	{
		public readonly ScriptContainer Parent;
		/// <summary>
		/// The first constructor leaves this null until SetTriggerVariables is called; lookups skip
		/// it while null.
		/// </summary>
		private IScriptVariable[] triggerVariables;
		private readonly IScriptVariable[] localVariables;
		private Dictionary<string, IScriptVariable> globalVariables;

		public ScriptVariableContainer(ScriptContainer script, IScriptVariable[] localVariables)
		{
			this.Parent = script;
			this.localVariables = localVariables;
			var scriptManager = World.Cmp<ScriptManager>();
			if (scriptManager != null)
			{
				// Keeps a reference to the manager's dictionary, not a copy; without a
				// ScriptManager, globals stay null and lookups skip them.
				this.globalVariables = scriptManager.aGlobalScriptVariables;
			}
		}

		public ScriptVariableContainer(ScriptVariableContainer containerToClone)
		{
			this.Parent = containerToClone.Parent;
			this.triggerVariables = containerToClone.triggerVariables;
			this.globalVariables = containerToClone.globalVariables;
			if (containerToClone.localVariables != null)
			{
				this.localVariables = new IScriptVariable[containerToClone.localVariables.Length];
				for (var i = 0; i < containerToClone.localVariables.Length; i++)
				{
					this.localVariables[i] = containerToClone.localVariables[i].Clone();
				}
			}
		}

		public IScriptVariable[] GetTriggerVariablesCopy()
		{
			// Expects trigger variables to have been set; the copy is a new array holding the same
			// variable objects.
			var copy = new IScriptVariable[this.triggerVariables.Length];
			this.triggerVariables.CopyTo(copy, 0);
			return copy;
		}

		public void SetTriggerVariables(IScriptVariable[] triggerVariables)
		{
			this.triggerVariables = triggerVariables;
		}

		/// <summary>
		/// Accepts a found variable that is a script variable of exactly the desired value type;
		/// otherwise it warns and returns null, as if not found.
		/// </summary>
		private ScriptVariable<T> CheckType<T>(ScriptVariable<T> desiredVariable, IScriptVariable foundVariable)
		{
			if (foundVariable is ScriptVariable<T>)
			{
				return (ScriptVariable<T>)foundVariable;
			}
			LoggingBase.Warn("Type mismatch for trigger/local/global variable '{0}' in script '{1}' ({2} is not {3})", desiredVariable.GetName(), this.Parent, foundVariable.GetType(), desiredVariable.GetType());
			return null;
		}

		public ScriptVariable<T> GetScriptVariable<T>(ScriptVariable<T> desiredVariable)
		{
			if (this.triggerVariables != null)
			{
				foreach (var foundVariable in this.triggerVariables)
				{
					// Names compare with string ==, so matching is ordinal and case-sensitive.
					if (foundVariable.GetName() == desiredVariable.GetName())
						return this.CheckType(desiredVariable, foundVariable);
				}
			}

			if (this.localVariables != null)
			{
				foreach (var foundVariable in this.localVariables)
				{
					if (foundVariable.GetName() == desiredVariable.GetName())
						return this.CheckType(desiredVariable, foundVariable);
				}
			}

			if (this.globalVariables != null)
			{
				IScriptVariable globalValue;
				if (this.globalVariables.TryGetValue(desiredVariable.GetName(), out globalValue))
				{
					return this.CheckType(desiredVariable, globalValue);
				}
			}

			// Reached only when no source holds the name; callers read null as missing.
			LoggingBase.Warn("Could not find trigger/local/global variable '{0}' in script '{1}'", desiredVariable.GetName(), this.Parent);
			return null;
		}
	}
}
