/*
 * Drives a trap's rock-throwing visuals. Attack snaps the requested heading to a quarter turn,
 * aims a spring bone that way and fires the attack trigger, and LateUpdate holds the bone at that
 * aim, easing toward it when smoothRotation is set. OnEffect moves the rock handed over through
 * SetUpcomingRockObject to the anchor bone, shows it and hides the anchor, waiting frame by frame
 * if the rock has not arrived yet. The anchor shows again 0.2 seconds after the reload state
 * exits.
 */
using UnityEngine;
using System.Collections;

namespace Seltalia.Client
{
	[AddComponentMenu ( "Sage/Game/TrapIndySage_GameController" )]
	public class TrapIndySage_GameController : TrapIndySage_BaseController
	{
		public string rockAnchorName;
		private Transform rockAnchor;
		public string rotationSpringName;
		public bool smoothRotation;
		private Transform springTransform;
		private Quaternion springRotation, smoothSpringRotation;

		private Heading lastDirection;
		private GameObject upcomingRock;

		public override void DoAwake ()
		{
			base.DoAwake ();
			rockAnchor = transform.FindChildRecursive ( rockAnchorName );
			LoggingBase<Object>.Assert ( rockAnchor != null, "Could not find rockAnchor bone '{0}'", rockAnchorName );
			springTransform = transform.FindChildRecursive ( rotationSpringName );
			LoggingBase<Object>.Assert ( springTransform != null, "Could not find rotationSpring bone '{0}'", rotationSpringName);

			reload_Exit += OnReloadExit;

			springRotation = smoothSpringRotation = Quaternion.Euler ( 270, 0, 0 );
			
		}

		private void OnReloadExit ()
		{
			// Invoke finds the method by its name, so renaming ShowRockAnchor stops the anchor
			// from reappearing without any compile error.
			Invoke ( "ShowRockAnchor", 0.2f );
		}

		private void ShowRockAnchor()
		{
			rockAnchor.gameObject.SetRenderersVisible ( true );
		}

		public void OnEffect ()
		{
			if ( upcomingRock == null )
			{
				StartCoroutine ( WaitForRock () );
				return;
			}

			upcomingRock.transform.position = rockAnchor.position;
			upcomingRock.transform.rotation = lastDirection.ToQuaternion ();

			upcomingRock.SetRenderersVisible ( true );
			rockAnchor.gameObject.SetRenderersVisible ( false );

			upcomingRock = null;
		}

		IEnumerator WaitForRock ()
		{
			while ( upcomingRock == null )
				yield return null;

			OnEffect ();
		}

		public void SetUpcomingRockObject ( GameObject upcomingRock )
		{
			this.upcomingRock = upcomingRock;
			if ( upcomingRock != null )
			{
				upcomingRock.SetRenderersVisible ( false );
			}
		}

		public void Attack ( Heading direction )
		{
			// Rounds to the nearest multiple of 90. An angle of 130 gives (int)175 / 90 = 1, so
			// 90. An angle of 44 gives 0, and 315 gives 4, so 360.
			lastDirection = new Heading ( ( (int)( direction.Angle + 45 ) / 90 ) * 90 );
			springRotation = Quaternion.Euler ( 270, 180 + lastDirection.Angle, 0 );

			if ( smoothRotation )
			{
				// Easing starts from the bone's current pose rather than from the last target.
				smoothSpringRotation = springTransform.rotation;
			}
			else
			{
				springTransform.rotation = springRotation;
			}

			Trigger_attack ();
		}

		void LateUpdate ()
		{
			if ( smoothRotation )
			{
				// Covers 4 * deltaTime of the remaining angle each frame, about 0.067 at 60 fps.
				// With a deltaTime of 0.25 or more the factor clamps to 1 and the bone snaps.
				smoothSpringRotation = Quaternion.Slerp ( smoothSpringRotation, springRotation, Mathf.Clamp01 ( 4 * Time.deltaTime ) );
				springTransform.rotation = smoothSpringRotation;
			}
			else
			{
				springTransform.rotation = springRotation;
			}
		}
	}
}
