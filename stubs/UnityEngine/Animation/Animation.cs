// Stand-in for the Unity engine (Animator, Animation and their clips, states and events): they keep the
// clips, parameters and settings given to them and animate nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1
	}

	public enum AnimatorCullingMode
	{
		AlwaysAnimate = 0,
		CullUpdateTransforms = 1,
		CullCompletely = 2
	}

	public class Motion : Object
	{
	}

	public sealed class AnimationClip : Motion
	{
		readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();

		public float length { get; set; }

		public WrapMode wrapMode { get; set; }

		public bool legacy { get; set; }

		public AnimationEvent[] events
		{
			get { return clipEvents.ToArray(); }
			set
			{
				clipEvents.Clear();
				clipEvents.AddRange(value);
			}
		}

		/// <summary>
		/// Empty here, so the GameObject is left unchanged; Unity poses it with the clip's values
		/// at the given time.
		/// </summary>
		public void SampleAnimation(GameObject go, float time)
		{
		}
	}

	public sealed class AnimationEvent
	{
		public float time { get; set; }

		public string functionName { get; set; }

		public string stringParameter { get; set; }

		public float floatParameter { get; set; }

		public Object objectReferenceParameter { get; set; }

		public AnimationState animationState { get; set; }
	}

	public sealed class AnimationState
	{
		readonly List<Transform> mixing = new List<Transform>();

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
			wrapMode = clip != null ? clip.wrapMode : WrapMode.Default;
		}

		public AnimationClip clip { get; private set; }

		public string name { get; set; }

		public bool enabled { get; set; }

		public float weight { get; set; }

		public float speed { get; set; } = 1f;

		public float time { get; set; }

		public int layer { get; set; }

		public WrapMode wrapMode { get; set; }

		public float length
		{
			get { return clip != null ? clip.length : 0f; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public void AddMixingTransform(Transform mix)
		{
			mixing.Add(mix);
		}

		public void AddMixingTransform(Transform mix, bool recursive)
		{
			mixing.Add(mix);
		}
	}

	// Keeps its clips as states; playing marks a state as running, but time never moves it on.
	public sealed class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> states = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public bool playAutomatically { get; set; } = true;

		public WrapMode wrapMode { get; set; }

		public AnimationCullingType cullingType { get; set; }

		public bool isPlaying
		{
			get { return states.Exists(s => s.enabled); }
		}

		public AnimationState this[string name]
		{
			get { return states.Find(s => s.name == name); }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states.RemoveAll(s => s.name == newName);
			states.Add(new AnimationState(clip, newName));
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if (state == null)
			{
				return false;
			}
			foreach (var s in states)
			{
				if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer))
				{
					s.enabled = false;
				}
			}
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		/// <summary>
		/// Both CrossFade overloads switch at once through Play; Unity fades the new state in over
		/// fadeLength.
		/// </summary>
		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		/// <summary>
		/// The weight jumps to targetWeight at once; Unity moves it there over fadeLength.
		/// </summary>
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state != null)
			{
				state.weight = targetWeight;
				state.enabled = targetWeight > 0f;
			}
		}

		public void Stop()
		{
			foreach (var s in states)
			{
				s.enabled = false;
				s.time = 0f;
			}
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.enabled = false;
				state.time = 0f;
			}
		}

		/// <summary>
		/// Empty here; Unity applies every state's current pose to the object.
		/// </summary>
		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(states).GetEnumerator();
		}
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
	}

	public class Avatar : Object
	{
	}

	public struct AnimatorStateInfo
	{
		internal int hash;

		public int nameHash
		{
			get { return hash; }
		}

		public float normalizedTime { get; internal set; }

		public float length { get; internal set; }

		public bool loop { get; internal set; }
	}

	// Keeps its parameters and the state last asked for; nothing is played.
	public class Animator : Behaviour
	{
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
		readonly Dictionary<int, int> stateHashes = new Dictionary<int, int>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public Avatar avatar { get; set; }

		public float speed { get; set; } = 1f;

		public bool applyRootMotion { get; set; }

		public AnimatorCullingMode cullingMode { get; set; }

		public int layerCount
		{
			// Fixed at one here; Unity reports the controller's layer count.
			get { return 1; }
		}

		// The engine hashes names with CRC-32; so does the stand-in.
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			return (int)~crc;
		}

		public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
		public void SetFloat(int id, float value) => floats[id] = value;
		public float GetFloat(string name) => GetFloat(StringToHash(name));
		public float GetFloat(int id) => floats.TryGetValue(id, out float v) ? v : 0f;
		public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
		public void SetInteger(int id, int value) => ints[id] = value;
		public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
		public void SetBool(int id, bool value) => bools[id] = value;
		public bool GetBool(string name) => GetBool(StringToHash(name));
		public bool GetBool(int id) => bools.TryGetValue(id, out bool v) && v;
		/// <summary>
		/// The trigger stays true until overwritten; Unity clears it when a transition uses it.
		/// </summary>
		public void SetTrigger(string name) => bools[StringToHash(name)] = true;
		public void SetTrigger(int id) => bools[id] = true;

		// Moves the parameter toward the value, reaching it after about dampTime seconds.
		public void SetFloat(int id, float value, float dampTime, float deltaTime)
		{
			float current = GetFloat(id);
			floats[id] = dampTime > 0f ? current + (value - current) * Mathf.Min(1f, deltaTime / dampTime) : value;
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(StringToHash(stateName), layer, normalizedTime);
		}

		/// <summary>
		/// Only the hash is kept and normalizedTime is ignored; Unity starts the state at that
		/// point.
		/// </summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			stateHashes[layer < 0 ? 0 : layer] = stateNameHash;
		}

		public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(stateName, layer, normalizedTime);
		}

		/// <summary>
		/// Only nameHash is filled in; normalizedTime, length and loop stay zero or false, whereas
		/// Unity reports the running state.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			int hash;
			stateHashes.TryGetValue(layerIndex, out hash);
			return new AnimatorStateInfo { hash = hash };
		}
	}
}
