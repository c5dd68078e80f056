using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>
	/// A collectible object that a unit carries in its animation; when the unit lets it go, it
	/// glides to where it lands.
	/// </summary>
	public class CollectibleClient : EvilBehaviour
	{
		/// <summary>Seconds the collectible takes to reach its place.</summary>
		public float slerpTime = 0.2f;

		/// <summary>Moves and turns the collectible smoothly to the place.</summary>
		public void Slerp(Vector3 position, Quaternion rotation)
		{
			StopAllCoroutines();
			StartCoroutine(transform.LocalMoveTo(position, rotation, slerpTime));
		}
	}
}
