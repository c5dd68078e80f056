using System;
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Evil.Serializers
{
	///<summary> This serializer class can only serialize Queues with other serializable items </summary>
	public static class QueueSerializer
	{
		/// <summary>
		/// This matches any Queue&lt;&gt; and returns the open generic type.
		/// </summary>
		public static Type GetSerializerType(Type toSerialize)
		{
			if (toSerialize.IsGenericType && toSerialize.GetGenericTypeDefinition() == typeof(Queue<>))
				return typeof(QueueSerializer<>);
			return null;
		}
	}
}
