/*
 * Component that holds only its Entity reference, with no state or behaviour.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SignalHorn : IComponent
	{
		public Entity Entity { get; private set; }
	}
}
