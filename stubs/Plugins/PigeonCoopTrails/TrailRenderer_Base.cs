// Stand-in for the Pigeon Coop trail renderers (PigeonCoopToolkit.Effects.Trails): keeps its settings and draws nothing.
namespace PigeonCoopToolkit.Effects.Trails
{
	using UnityEngine;

	public abstract class TrailRenderer_Base : MonoBehaviour
	{
		public static bool _DEBUG_NoTrails;

		public bool Emit;
	}
}
