/*
 * Concrete component that adds nothing to TrapTeslaSage_BaseController. TrapTeslaClient finds it
 * among its children.
 */
using UnityEngine;

namespace Seltalia.Client
{
	[AddComponentMenu ( "Sage/Game/TrapTeslaSage_GameController" )]
	public class TrapTeslaSage_GameController : TrapTeslaSage_BaseController
	{
	}
}
