/*
 * When the synchronised alive flag turns false, plays the throne room's destruction effect. Lights
 * fade to zero, particle emission stops and each system is destroyed a second later, and the
 * camera shakes. The atmosphere sound is removed, and the lord model collapses sideways before
 * being hidden. Both fades run as coroutines started by name and last about one second of frame
 * time.
 */
using UnityEngine;
using System.Collections;

namespace Seltalia.Client
{
	class DungeonHeartDestroyedEffect : EvilBehaviour
	{
		[SynchFrom(57683)]
		private void OnDied(bool alive)
		{
			// Only the death transition triggers the effect; a true value does nothing.
			if (alive)
				return;
			
			ThroneRoomClient throneRoom = ThroneRoomClient.GetInstance(OwnerClient.Get(this));
			if (throneRoom == null)
				return;
			// get all lights
			foreach (Light l in throneRoom.GetComponentsInChildren<Light>())
			{
				Animation anim = l.GetComponent<Animation>();
				// shut down all light animations
				if (anim != null)
					anim.Stop();
				// lerp to 0
				StartCoroutine("LightOff", l);
			}
			// get all particle systems
			foreach (ParticleSystem sys in throneRoom.GetComponentsInChildren<ParticleSystem>())
			{
				// switch off emission
				sys.enableEmission = false;
				// destroy it soon
				Destroy(sys, 1);
			}
			// shake!
			GodsCamera.StartCameraShake(0.6f, 0.7f);
			// disable atmospheric noise
			AtmoSound atmo = throneRoom.GetComponent<AtmoSound>();
			if (atmo != null)
				Destroy(atmo);
			if (throneRoom.theLord != null)
				StartCoroutine("FadeTheLord", throneRoom.theLord.transform);			
		}

		IEnumerator LightOff(Light l)
		{
			float start = l.intensity;
			// t counts down from 1 over roughly a second, so at t = 0.5 the light is at half its
			// starting intensity; the loop also ends if the light is destroyed.
			float t = 1;
			while (l && t > 0)
			{
				t -= Time.deltaTime;
				l.intensity = Mathf.Lerp(0, start, t);
				yield return null;
			}
		}

		IEnumerator FadeTheLord(Transform theLord)
		{
			Vector3 start = theLord.localScale;
			// Only x and z go to zero, so the lord flattens while keeping its height.
			Vector3 target = new Vector3(0, start.y, 0);
			float t = 1;
			while (theLord && t > 0)
			{
				t -= Time.deltaTime;
				theLord.localScale = Vector3.Lerp(target, start, t);
				yield return null;
			}
			// Renderers are hidden once the fade ends, unless the transform was destroyed during
			// it.
			if (theLord != null)
				theLord.gameObject.SetRenderersVisible(false);
		}

		/// <summary>
		/// Editor context-menu entry that runs the death effect directly, for testing.
		/// </summary>
		[ContextMenu("Test")]
		private void Test()
		{
			OnDied(false);
		}
	}
}
