using Seltalia.Shared;

namespace Seltalia.Client
{
	/// <summary>
	/// HellforgeSkull game manager.
	/// </summary>
	[UnityEngine.AddComponentMenu("Sage/Game/HellforgeSkull_GameController")]
	public class HellforgeSkull_GameController : HellforgeSkull_BaseController
	{
	}
}
