// Stand-in for the Unity engine (ParticleSystem, ParticleSystemRenderer): a particle system keeps its
// settings and emits no particles. It counts as playing from Play until Stop or Pause, a system that does not
// loop only until its duration has passed.
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		bool playing;
		bool isPaused;
		float startedAt;

		public bool isPlaying
		{
			get { return playing && (loop || Time.time - startedAt < duration); }
		}

		public bool loop { get; set; } = true;

		public float duration { get; set; } = 5f;

		public float time { get; set; }

		public float startSize { get; set; } = 1f;

		public Color startColor { get; set; } = Color.white;

		public bool enableEmission { get; set; } = true;

		// No particle is ever emitted.
		public int particleCount
		{
			get { return 0; }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			ForEach(withChildren, ps =>
			{
				if (!ps.isPaused)
				{
					ps.startedAt = Time.time;
				}
				ps.playing = true;
				ps.isPaused = false;
			});
		}

		public void Pause()
		{
			Pause(true);
		}

		public void Pause(bool withChildren)
		{
			ForEach(withChildren, ps =>
			{
				if (ps.isPlaying)
				{
					ps.playing = false;
					ps.isPaused = true;
				}
			});
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			ForEach(withChildren, ps =>
			{
				ps.playing = false;
				ps.isPaused = false;
			});
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
		}

		// Nothing is simulated, so an emitted particle never comes to be.
		public void Emit(Vector3 position, Vector3 velocity, float size, float lifetime, Color32 color)
		{
		}

		public void Simulate(float t, bool withChildren = true, bool restart = true)
		{
			ForEach(withChildren, ps => ps.time = restart ? t : ps.time + t);
		}

		public bool IsAlive()
		{
			return IsAlive(true);
		}

		public bool IsAlive(bool withChildren)
		{
			bool alive = false;
			ForEach(withChildren, ps => alive |= ps.isPlaying);
			return alive;
		}

		void ForEach(bool withChildren, System.Action<ParticleSystem> action)
		{
			if (!withChildren)
			{
				action(this);
				return;
			}
			foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
			{
				action(ps);
			}
		}
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
