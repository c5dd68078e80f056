/*
 * Concrete game component for the destructable Sage controller, adding nothing.
 */
using UnityEngine;
using SageInternal;

namespace Seltalia.Client
{
	[AddComponentMenu("Sage/Game/DestructableSage_GameController")]
	public class DestructableSage_GameController : DestructableSage_BaseController
	{
	}
}
