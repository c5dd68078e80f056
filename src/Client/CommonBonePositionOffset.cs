using System;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A place on a character: one of its common bones (marked by a CommonBone component) plus a
	/// world-space offset and a rotation. A character without the bone uses the fallback bone, and
	/// without that its root.
	/// </summary>
	[Serializable]
	public class CommonBonePositionOffset
	{
		public CommonBones bone;
		public Vector3 positionOffset;
		public Quaternion rotationOffset = Quaternion.identity;

		/// <summary>The transform of the bone on the object.</summary>
		public Transform FindBone(GameObject go, CommonBones fallback)
		{
			Transform found = null;
			Transform fallbackFound = null;
			foreach (var commonBone in go.GetComponentsInChildren<CommonBone>(true))
			{
				if (commonBone.Bone == bone)
					found = commonBone.transform;
				else if (commonBone.Bone == fallback && fallbackFound == null)
					fallbackFound = commonBone.transform;
			}
			return found ?? fallbackFound ?? go.transform;
		}

		public Vector3 GetPosition(GameObject go, CommonBones fallback = CommonBones.None)
		{
			return FindBone(go, fallback).position + positionOffset;
		}

		public void GetWorldTransform(GameObject go, out Vector3 position, out Quaternion rotation)
		{
			var t = FindBone(go, CommonBones.None);
			position = t.position + positionOffset;
			rotation = t.rotation * rotationOffset;
		}

		public Pair<Vector3, Quaternion> GetLocation(GameObject go)
		{
			Vector3 position;
			Quaternion rotation;
			GetWorldTransform(go, out position, out rotation);
			return new Pair<Vector3, Quaternion>(position, rotation);
		}

		/// <summary>Puts the effect at this place and makes it follow the bone.</summary>
		public void Attach(GameObject target, GameObject effect)
		{
			Vector3 position;
			Quaternion rotation;
			GetWorldTransform(target, out position, out rotation);
			effect.transform.SetParent(FindBone(target, CommonBones.None), true);
			effect.transform.position = position;
			effect.transform.rotation = rotation;
		}

		/// <summary>Leaves the effect where it is, no longer following the target.</summary>
		public void Detach(GameObject target, GameObject effect)
		{
			if (effect.transform.IsChildOf(target.transform))
				effect.transform.SetParent(null, true);
		}
	}
}
