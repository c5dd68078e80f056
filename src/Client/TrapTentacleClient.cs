/*
 * Plays the tentacle attack on the child controller when the helper's attack event fires. It also
 * turns an optional named bone toward the synchronized current target over a few frames. The
 * broken state goes to the controller's broken flag.
 */
using UnityEngine;
using System.Collections;

namespace Seltalia.Client
{
	class TrapTentacleClient : ChangineGameControllerBase<TrapTentacle_Sage_GameController>
	{
		[SerializeField]
		private string boneToRotate;
		private Transform bone;

		[SynchFrom ( SynchableProperty.trapTentacleCurrentTarget )]
		private Transform currentTarget;
		
		protected override void EvilStart()
		{
			base.EvilStart();

			helper = UtilsClient.GetOrAddComponent<SageControllerHelper>(this);
			helper.UpdateProperties = () => {};
			helper.OnTriggerAttack += Attack;

			if(!string.IsNullOrEmpty(boneToRotate))
				bone = transform.Find(boneToRotate);
		}

		SageControllerHelper helper;
		protected override void EvilDestroy ()
		{
			if(helper)
				helper.OnTriggerAttack -= Attack;
			base.EvilDestroy ();
		}

		void Attack ()
		{
			// Looked up again here in case it was missing at start. transform.Find matches a
			// direct child or a slash-separated path, not any descendant.
			if(bone == null && !string.IsNullOrEmpty(boneToRotate))
				bone = transform.Find(boneToRotate);

			if ( Controller != null )
			{
				Controller.Trigger_attack();
				if ( bone != null && currentTarget != null )
				{
					// The coroutine is started by its name, so renaming SlerpLookAt breaks this
					// call.
					StartCoroutine( "SlerpLookAt", ( ( currentTarget.position - transform.position ).ConvertCoordTypes<Pos, Heading>() ).ToQuaternion());
				}
			}
		}

		IEnumerator SlerpLookAt(Quaternion q)
		{
			Quaternion start = bone.rotation;
			float t = 0;
			while(t < 1)
			{
				yield return null;
				t += Time.deltaTime;
				bone.rotation = Quaternion.Slerp(start, q, t);
				t += Time.deltaTime;
			}
		}

		protected override void SetBrokenState (bool broken)
		{
			Controller.broken = broken;
		}
	}
}
