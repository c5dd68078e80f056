/*
 * Keeps a registry of component types. Each registered type is indexed by its component name, and
 * the requirements named by its AutoAddComponent attributes are stored as lists of names.
 * GetDependencies turns those names back into types, and CollectAllDependencies follows them
 * transitively. A requirement must itself be registered before its dependents are resolved,
 * because each lookup goes through GetInterfaceType's assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Server implementation of the TypeManager.
	/// </summary>
	public class TypeManager
	{
		public static TypeManager Instance { get; set; }

		internal HashSet<Type> componentTypes = new HashSet<Type>();

		/// <summary>
		/// Keyed by the dependent's component name. The values hold each requirement type's Name,
		/// which is turned back into a type later through interfaceNameTypeMapping.
		/// </summary>
		private Dictionary<string, List<string>> dependencies = new Dictionary<string, List<string>>();

		private Dictionary<string, Type> interfaceNameTypeMapping = new Dictionary<string, Type>();

		public IEnumerable<Type> ComponentTypes
		{
			get { return componentTypes; }
		}

		public bool TryGetInterfaceType(string componentName, out Type type)
		{
			return interfaceNameTypeMapping.TryGetValue(componentName, out type);
		}

		public Type TryGetInterfaceType(string componentName)
		{
			Type result;
			if (interfaceNameTypeMapping.TryGetValue(componentName, out result))
			{
				return result;
			}
			return null;
		}

		public Type GetInterfaceType(string componentName)
		{
			LoggingBase<IComponent>.Assert(interfaceNameTypeMapping.ContainsKey(componentName), "Requested Unknown component {0}", componentName);
			return interfaceNameTypeMapping[componentName];
		}

		public void RegisterType(Type type)
		{
			componentTypes.Add(type);
			// Dictionary.Add throws when the component name is already present, so two types with
			// the same name cannot both register. The HashSet add above silently ignores a
			// repeated type.
			interfaceNameTypeMapping.Add(ComponentUtils.GetComponentName(type), type);
			foreach (var req in type.GetCustomAttributes<AutoAddComponentAttribute>())
			{
				// A requirement that is not an IComponent type is not recorded as a dependency.
				if (typeof (IComponent).IsAssignableFrom(req.Requirement))
				{
					dependencies.AddToList(ComponentUtils.GetComponentName(type), req.Requirement.Name);
				}
			}
		}

		public IEnumerable<Type> GetDependencies(Type type)
		{
			List<string> deps;
			if (dependencies.TryGetValue(ComponentUtils.GetComponentName(type), out deps))
			{
				// The names are resolved lazily, so an unknown name only asserts once the result
				// is enumerated.
				return deps.Select(t => GetInterfaceType(t));
			}
			return new Type[0];
		}

		/// <summary>
		/// Recursive; dependencies already collected are skipped, so a dependency cycle
		/// terminates.
		/// </summary>
		public void CollectAllDependencies(HashSet<Type> allDependencies, Type c)
		{
			allDependencies.Add(c);
			// Lookups go through the static Instance rather than this object. Example: A needs B
			// and B needs A. A is added, B is visited and added, and B's dependency A is already
			// in the set, so the recursion stops.
			foreach (var dependency in Instance.GetDependencies(c))
			{
				if (!allDependencies.Contains(dependency))
				{
					CollectAllDependencies(allDependencies, dependency);
				}
			}
		}
	}
}
