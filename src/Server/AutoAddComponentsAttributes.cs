using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// AllowMultiple lets one class carry several of these attributes, each naming one type through
	/// Requirement.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class AutoAddComponentAttribute : Attribute
	{
		public AutoAddComponentAttribute(Type target)
		{
			requirementOrRemote = target;
		}

		/// <summary>
		/// The callers only pass an empty list of names, and nothing reads it.
		/// </summary>
		public AutoAddComponentAttribute(Type target, string[] properties)
			: this(target)
		{
		}

		private Type requirementOrRemote;
		/// <summary>
		/// Read-only, and set only by the constructors.
		/// </summary>
		public Type Requirement
		{
			get
			{
				return requirementOrRemote;
			}
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NoDynamicAddAttribute : Attribute
	{
		public NoDynamicAddAttribute()
		{
		}
	}
}
