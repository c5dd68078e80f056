/*
 * Declares two empty marker attributes that can be applied only to properties and fields.
 */
using System;
using UnityEngine;

namespace Seltalia.Server
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class MultiplicativeAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class AdditiveAttribute : Attribute
	{
	}
}
