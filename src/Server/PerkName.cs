using Seltalia.Space2D;
using Seltalia.Util;
using Seltalia.Util.UberLinq;
using Dbg = System.Diagnostics.Debug;
using Seltalia.Shared;
using Seltalia.Shared.Components.Regions;
using Seltalia.Shared.Components.Gameplay;
using Seltalia.Shared.ObjectModel2.Support;
using Seltalia.Shared.Simulation;
using Seltalia.Shared.Serialization.Protobuf;
using Thread = Seltalia.Util.Threading.CancelableThread;

namespace Seltalia.Server
{
	/// <summary>
	/// Marks a perk template as a named perk. PerkManager only treats a level-up as successful when
	/// this is present.
	/// </summary>
	public class PerkName : IComponent, IValidatableObject
	{
		[Persist]
		public string Name;

		public Entity Entity { get; private set; }
	}
}
