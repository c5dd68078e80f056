/*
 * Holds inspector settings for how an object reacts to evilification: flags, an amount, a trigger
 * position, and a move or rotate mode with its direction, center, axis and angle.
 */
using System;
using UnityEngine;

namespace Seltalia.Client
{
	public class EvilificationTarget : MonoBehaviour
	{
		[EnumFlags]
		public EvilificationTarget.Flags evilificationFlags;

		public float amount;

		public Vector3 triggerPosition = Vector3.zero;

		public EvilificationTarget.Mode evilificationMode = EvilificationTarget.Mode.Move_WorldSpace;

		public Vector3 direction = Vector3.down;

		public Vector3 center = Vector3.zero;

		public Vector3 axis = Vector3.left;

		public float angle = 110f;

		private void OnValidate ()
		{
			// Keeps the direction at unit length after each inspector edit. A zero vector stays
			// zero.
			direction.Normalize ();
		}

		//
		// Nested Types
		//
		[Flags]
		public enum Flags
		{
			SectorState = 1
		}

		public enum Mode
		{
			Move_ObjectSpace,
			Move_WorldSpace,
			Rotate_ObjectSpace,
			None = 3
		}
	}
}
