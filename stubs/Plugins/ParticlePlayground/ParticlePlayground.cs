// Stand-in for Particle Playground (ParticlePlayground): particle systems that keep their switches and emit nothing.
// The project itself defines the *C enums and the OnPlaygroundParticle delegate.
namespace ParticlePlayground
{
	using UnityEngine;

	public class PlaygroundParticlesC : MonoBehaviour
	{
		public bool emit = true;

		public bool Culled { get; set; }
	}

	public class ParticleProjectionC
	{
	}

	/// <summary>
	/// One particle handed to an event.
	/// </summary>
	public class PlaygroundEventParticle
	{
	}
}
