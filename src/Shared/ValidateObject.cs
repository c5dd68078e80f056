/*
 * The IsValid extension checks in a fixed order: null is invalid. IValidatableObjectExplicit and
 * ValidatableObject then answer for themselves. Next come this thread's server and client
 * validators, where a null result defers to the next step. Last, a Thought uses its own IsValid,
 * and any other object counts as valid.
 */
using Seltalia.Shared;
using System;

public static class ValidateObjectExtension
{
	/// <summary>
	/// Every thread can have its own validater. This speedups things a bit.
	/// </summary>
	[ThreadStatic]
	public static Func<IValidatableObject, bool?> ServerValidater;
	[ThreadStatic]
	public static Func<IValidatableObject, bool?> ClientValidater;
	[ThreadStatic]
	public static bool IsInitialized = false;

	public static bool IsValid(this IValidatableObject self)
	{
		if (self == null) return false;
		var ex = self as IValidatableObjectExplicit;
		if (ex != null)
			return ex.IsValidExplicit();
		var vo = self as Seltalia.Shared.ValidatableObject;
		if (vo != null)
			return vo.IsValid();
		if (ServerValidater != null)
		{
			var result = ServerValidater(self);
			if (result.HasValue)
				return result.Value;
		}
		if (ClientValidater != null)
		{
			var result = ClientValidater(self);
			if (result.HasValue)
				return result.Value;
		}
		var thought = self as Thought;
		return thought == null || thought.IsValid;
	}
}

namespace Seltalia.Shared
{
	public abstract class ValidatableObject : IValidatableObject
	{
		public abstract bool IsValid();
	}
}
