/*
 * Marker component whose positions RandomPerkManager uses as orb spawn points.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class RandomPerkLocation : IComponent, IValidatableObject
	{
		public Entity Entity { get; private set; }
	}
}
