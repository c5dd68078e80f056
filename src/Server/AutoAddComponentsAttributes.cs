using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class AutoAddComponentAttribute : Attribute
	{
		public AutoAddComponentAttribute(Type target)
		{
			requirementOrRemote = target;
		}

		private Type requirementOrRemote;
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
