using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// Scene-wide look settings that GlobalParameterUpdater hands to the shaders: the noise
	/// texture and the snow on outside terrain. Globals creates it from Resources/Globals.
	/// </summary>
	public class VisualSceneSettings : MonoBehaviour
	{
		public Texture2D Noise2D;

		public bool Snow;
		[Range(0f, 1f)] public float SnowAmount;
		public float SnowFrequency = 1f;
		public float SnowTinting;
		public Texture2D SnowTexture;
	}
}
