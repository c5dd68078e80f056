/*
 * Component holding a persisted name; PerkManager counts a created perk that has it as a
 * successful level-up.
 */
using Seltalia.Util;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class PerkName : IComponent, IValidatableObject
	{
		[Persist]
		public string Name;

		public Entity Entity { get; private set; }
	}
}
