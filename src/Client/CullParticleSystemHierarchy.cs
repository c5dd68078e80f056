/*
 * Pauses every looping ParticleSystem returned by CmpAll on this object while the RendererWatcher
 * here reports it invisible, and plays them again when it reports visible. EvilStart subscribes to
 * the watcher, adding one if needed, and EvilDestroy unsubscribes. The callbacks record isVisible
 * but act only while the component is enabled, and enabling applies the recorded state. Disabling
 * resumes the systems if they were paused. Any PlaygroundParticlesC on the same object has its
 * Culled flag kept in step.
 */
namespace Seltalia.Client {
using UnityEngine;


// attach to a particle system to make it more efficient
// wrt. culling.
// Note: do not attach CullParticleSystemHierarchy and
// CullParticleSystem to the same object.
public class CullParticleSystemHierarchy : EvilBehaviour
{
	bool isVisible;

	protected override void EvilStart()
	{
		base.EvilStart();
		var watcher = gameObject.GetOrAddComponent<RendererWatcher>();
		watcher.onBecameVisible += BecameVisible;
		watcher.onBecameInvisible += BecameInvisible;
	}

	protected override void EvilDestroy()
	{
		var watcher = gameObject.GetComponent<RendererWatcher>();
		if (watcher != null)
		{
			watcher.onBecameVisible -= BecameVisible;
			watcher.onBecameInvisible -= BecameInvisible;
		}
		base.EvilDestroy();
	}

	protected override void OnEvilEnable()
	{
		// perf: ~100ns
		base.OnEvilEnable();
		// isVisible starts false, so before the watcher first reports visible, enabling pauses the
		// systems.
		if (isVisible)
			ResumeParticleSystems();
		else
			PauseParticleSystems();
	}

	protected override void OnEvilDisable()
	{
		// Playback is restored on disable so that the systems are not left paused once this
		// component stops reacting to visibility.
		if (!isVisible)
		{
			ResumeParticleSystems();
		}
		
		base.OnEvilDisable();
	}

	void BecameVisible(RendererWatcher watcher)
	{
		isVisible = true;

		if (WasEnabled)
			ResumeParticleSystems();
	}

	void BecameInvisible(RendererWatcher watcher)
	{
		isVisible = false;

		if (WasEnabled)
			PauseParticleSystems();
	}

	void ResumeParticleSystems()
	{
		var systems = this.gameObject.CmpAll<ParticleSystem>();
		// The try/finally disposes the enumerator even if Play or GetComponent throws.
		try
		{
			while (systems.MoveNext())
			{
				var ps = systems.current;
				if (ps.loop)
				{
					ps.Play();
					
					var simpleParticle = ps.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
					if (simpleParticle != null)
					{
						simpleParticle.Culled = false;
					}
				}
			}
		}
		finally
		{
			systems.Dispose();
		}
	}

	void PauseParticleSystems()
	{
		var systems = this.gameObject.CmpAll<ParticleSystem>();
		try
		{
			while (systems.MoveNext())
			{
				var ps = systems.current;
				if (ps.loop)
				{
					// In this method Culled is set before Pause, whereas ResumeParticleSystems
					// sets it after Play, so the flag and the playback change happen in mirrored
					// order.
					var simpleParticle = ps.GetComponent<ParticlePlayground.PlaygroundParticlesC>();
					if (simpleParticle != null)
					{
						simpleParticle.Culled = true;
					}
					
					ps.Pause();
				}
			}
		}
		finally
		{
			systems.Dispose();
		}
	}
}
}
