using UnityEngine;

namespace Seltalia.Client
{
	/// <summary>Marks a place where a collectible pile shows one of its pieces.</summary>
	public class CollectiblePositionMarker : MonoBehaviour
	{
	}
}
