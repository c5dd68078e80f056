/*
 * Component for the pentagram controller, added from the Sage/Game menu, with no members of its
 * own.
 */
using UnityEngine;

namespace Seltalia.Client {
	[AddComponentMenu("Sage/Game/ConjurationHallPentagramSage_GameController")]
	public class ConjurationHallPentagramSage_GameController : ConjurationHallPentagramSage_BaseController {
	}
}
