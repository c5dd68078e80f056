/*
 * Component holding only its Entity reference, with no other state.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class HeroicPerkReceiver : IComponent, IValidatableObject
	{
		public Entity Entity { get; private set; }
	}
}
