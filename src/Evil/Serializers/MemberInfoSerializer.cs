/*
 * Maps the reflection types PropertyInfo, FieldInfo and MemberInfo to the generic member
 * serializer closed over that type; for any other type it returns null.
 */
using System;
using System.Reflection;
using Seltalia.Evil;

namespace Seltalia.Evil.Serializers
{
	class MemberInfoSerializer
	{
		public MemberInfoSerializer()
		{
		}

		public static Type GetSerializerType(Type toSerialize)
		{
			if (toSerialize == typeof(PropertyInfo)
				|| toSerialize == typeof(FieldInfo)
				|| toSerialize == typeof(MemberInfo))
				return typeof(MemberInfoSerializer<>).MakeGenericType(toSerialize);
			return null;
		}
	}
}
