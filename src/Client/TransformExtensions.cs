/*
 * Extension helpers for Unity transforms: a coroutine that blends a transform to a local pose over
 * time, syncing a transform with a PosHead position and heading, and removing children. The
 * emptiness helpers forward to TransformUtils.
 */
namespace Seltalia.Client
{
	public static class TransformExtensions
	{
		/// <summary>
		/// Coroutine that moves and turns the transform from where it is to the local pose within
		/// duration seconds, ending exactly there.
		/// </summary>
		public static System.Collections.IEnumerator LocalMoveTo(this UnityEngine.Transform transform, UnityEngine.Vector3 localPosition, UnityEngine.Quaternion localRotation, float duration)
		{
			var startPosition = transform.localPosition;
			var startRotation = transform.localRotation;
			for (float t = 0f; t < duration; t += UnityEngine.Time.deltaTime)
			{
				// Blend factor from 0 toward 1; with duration 2 and a frame at t = 0.5 it is 0.25.
				// A zero or negative duration skips the loop and snaps straight to the target.
				float f = t / duration;
				transform.localPosition = UnityEngine.Vector3.Lerp(startPosition, localPosition, f);
				transform.localRotation = UnityEngine.Quaternion.Slerp(startRotation, localRotation, f);
				yield return null;
			}
			transform.localPosition = localPosition;
			transform.localRotation = localRotation;
		}

		public static void SetPosHead(this UnityEngine.Transform transform, PosHead posHead)
		{
			// Only X and Z are compared, and the transform is written only when they or the
			// heading differ. The height comes from the ground lookup in ToVector3Ground.
			if (!UnityEngine.Mathf.Approximately(transform.position.x, posHead.Position.X) ||
			    !UnityEngine.Mathf.Approximately(transform.position.z, posHead.Position.Z))
			{
				transform.position = posHead.Position.ToVector3Ground();
			}

			if (!UnityEngine.Mathf.Approximately(transform.rotation.ToHeading().Angle, posHead.Heading.Angle))
			{
				transform.rotation = posHead.Heading.ToQuaternion();
			}
		}

		public static bool IsEmpty(this UnityEngine.Transform root)
		{
			return TransformUtils.IsEmpty(root);
		}

		public static void DestroyEmptyChildren(this UnityEngine.Transform root, bool excludePrefabs)
		{
			TransformUtils.DestroyEmptyChildren(root, excludePrefabs);
		}

		public static void DestroyChildren(this UnityEngine.Transform root)
		{
			for (var i = root.childCount - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(root.GetChild(i).gameObject);
			}
		}
	}
}
