/*
 * Pauses a looping particle system while its renderer is out of every camera's view and resumes it
 * when seen again, also setting the Culled flag of a PlaygroundParticlesC on the same object.
 * Visibility callbacks act only when WasEnabled is set. Enabling applies the stored visibility,
 * and disabling resumes a paused system so it is not left frozen.
 */
using UnityEngine;
using ParticlePlayground;

namespace Seltalia.Client {

	public class CullParticleSystemLegacy : EvilBehaviour {
		private bool isVisible;
		private ParticleSystem ps;

		protected override void EvilAwake() {
			base.EvilAwake();
			ps = GetComponent<ParticleSystem>();
			// Every later method dereferences ps, so without one the component removes itself.
			if (ps == null) {
				Destroy(this);
				return;
			}
		}

		void OnBecameVisible() {
			if (isVisible) {
				return;
			}

			isVisible = true;
			if (WasEnabled) {
				ResumeParticleSystems();
			}
		}

		void OnBecameInvisible() {
			if (!isVisible) {
				return;
			}
			
			isVisible = false;
			if (WasEnabled) {
				PauseParticleSystems();
			}
		}

		protected override void OnEvilEnable() {
			base.OnEvilEnable();
			if (isVisible) {
				ResumeParticleSystems();
				return;
			}
			PauseParticleSystems();
		}

		protected override void OnEvilDisable() {
			// ps can be null here when EvilAwake destroyed this component.
			if (!isVisible && ps != null) {
				ResumeParticleSystems();
			}
			base.OnEvilDisable();
		}

		void ResumeParticleSystems() {
			// Non-looping systems are never paused or resumed here, so one-shot effects still
			// finish.
			if (ps.loop) {
				ps.Play(false);

				var particlePg = ps.GetComponent<PlaygroundParticlesC>();
				if (particlePg != null) {
					particlePg.Culled = false;
				}
			}
		}

		void PauseParticleSystems() {
			if (ps.loop) {
				var particlePg = ps.GetComponent<PlaygroundParticlesC>();
				if (particlePg != null) {
					particlePg.Culled = true;
				}

				if (ps.particleCount == 0) {
					// Particle systems with no particles emit at least one particle before being paused.
					ps.Emit(ps.transform.position, Vector3.zero, 0, 1, new Color32(0, 0, 0, 0));
				}

				ps.Pause(false);
			}
		}
	}
}
