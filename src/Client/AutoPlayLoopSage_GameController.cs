/*
 * Component for the AutoPlayLoopSage controller that can be added from the menu and adds nothing
 * to its base.
 */
using UnityEngine;

namespace Seltalia.Client {
	[AddComponentMenu("Sage/Game/AutoPlayLoopSage_GameController")]
	public class AutoPlayLoopSage_GameController : AutoPlayLoopSage_BaseController {
	}
}
