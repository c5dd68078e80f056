/*
 * Pauses and resumes the looping ParticleSystem on this object according to a sphere registered
 * with Globals.CullingGroups. Enabling registers the sphere and pauses the system, and the
 * sphere's onStateChanged callback then plays or pauses it. A transform change moves the sphere to
 * the new BoundSphere. Disabling deletes the sphere and, if the system was paused, resumes it.
 */
namespace Seltalia.Client {
using Seltalia.Shared;
using UnityEngine;


// attach to a particle system to make it more efficient
// wrt. culling.
// Note: do not attach CullParticleSystemHierarchy and
// CullParticleSystem to the same object.
public class CullParticleSystem : EvilBehaviour, IEvilUpdateBase, IEvilUpdateDebug, IEvilUpdateTransformChanged
{
	public Vector3 offset = Vector3.zero;
	public float radius = 2.0f;
	bool isVisible;
	ParticleSystem ps;
	
	void IEvilUpdateTransformChanged.EvilUpdateTransformChanged()
	{
		Globals.CullingGroups.UpdateSphere(cullingSphere, BoundSphere);
	}

	public Vector4 BoundSphere
	{
		get
		{
			// The sphere's centre is the offset point in world space, with the radius carried in
			// w; for example, offset (0,1,0) on an unscaled object at (5,0,0) with radius 2 gives
			// (5,1,0,2).
			var result = (Vector4)transform.TransformPoint(offset);
			result.w = radius;
			return result;	
		}
	}

	protected override void EvilAwake()
	{
		base.EvilAwake();

		ps = GetComponent<ParticleSystem>();
		// Without a ParticleSystem the component removes itself, because ResumeParticleSystems and
		// PauseParticleSystems dereference ps.
		if (ps == null)
			Destroy(this);
	}

	protected override void OnEvilEnable()
	{
		// perf: ~100ns
		base.OnEvilEnable();
		InitCulling();
	}

	protected override void OnEvilDisable()
	{
		DeinitCulling();
		
		if (!isVisible && ps != null)
		{
			ResumeParticleSystems();
		}

		base.OnEvilDisable();
	}

	CullingSphereRef cullingSphere;

	void VisibilityChanged(bool state)
	{
		// Repeated reports of the same state are ignored, so Play and Pause run only on real
		// transitions.
		if (isVisible == state)
			return;

		isVisible = state;

		if (state)
			ResumeParticleSystems();
		else
			PauseParticleSystems();
	}

	void InitCulling()
	{
		if (cullingSphere == null)
		{
			cullingSphere = Globals.CullingGroups.AddSphere(CullingGroupType.ParticleSystems, BoundSphere);
			cullingSphere.onStateChanged += VisibilityChanged;
			// The system starts out treated as invisible and paused, and stays paused until the
			// culling group reports a change to visible.
			isVisible = false;
			PauseParticleSystems();
		}
	}

	void DeinitCulling()
	{
		if (cullingSphere != null && Globals.HasInstance())
			Globals.CullingGroups.DeleteSphere(ref cullingSphere);
	}

	void ResumeParticleSystems()
	{
		// Non-looping systems are left alone, and passing false limits Play and Pause to this one
		// system, leaving its children untouched.
		if (ps.loop)
			ps.Play(false);
	}

	void PauseParticleSystems()
	{
		if (ps.loop)
			ps.Pause(false);
	}

	EvilBehaviourUpdater IEvilUpdateBase._Debug_Updater { get { return _Debug_Updater; } set { _Debug_Updater = value; } }
}
}
