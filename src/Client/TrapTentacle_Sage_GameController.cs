/*
 * Concrete component with no members of its own. All of its behavior comes from
 * TrapTentacle_Sage_BaseController.
 */
using UnityEngine;

namespace Seltalia.Client
{
	[AddComponentMenu ( "Sage/Game/TrapTentacle_Sage_GameController" )]
	public class TrapTentacle_Sage_GameController : TrapTentacle_Sage_BaseController
	{
	}
}
