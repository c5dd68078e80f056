using UnityEngine;

namespace Seltalia.Evil
{
	public static class QuaternionExtensions
	{
		/// <summary>
		/// Keeps only the yaw: the forward direction is flattened onto the XZ plane.
		/// </summary>
		public static Quaternion GetXZRotation(
			this Quaternion orientation
		)
		{
			Vector3 forwardVec = orientation * Vector3.forward; // because unity is "left handed"
			forwardVec.y = 0.0f;
			float sqrMagnitude = forwardVec.sqrMagnitude;
			// A nearly vertical forward has no usable heading, so identity is returned.
			if(sqrMagnitude < 0.001f)
				return Quaternion.identity;
			float oneOverSqrtMagnitude = 1.0f / Mathf.Sqrt(sqrMagnitude); // we don't compute magnitude, but directly this as is cheaper
			forwardVec.x *= oneOverSqrtMagnitude;
			forwardVec.z *= oneOverSqrtMagnitude;

			return Quaternion.LookRotation(forwardVec, Vector3.up);
		}
	}
}
