/*
 * Offers the generic object serializer for every class or interface type; for value types it
 * returns null.
 */
using System;

namespace Seltalia.Shared
{
	public static class ObjectSerializer
	{
		public static Type GetSerializerType(Type toSerialize)
		{
			if (toSerialize.IsClass || toSerialize.IsInterface)
				return typeof(ObjectSerializer<>).MakeGenericType(toSerialize);
			return null;
		}
	}
}
