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
	/// Marker for a possible orb spawn spot. The manager reads only its entity's position.
	/// </summary>
	public class RandomPerkLocation : IComponent, IValidatableObject
	{
		public Entity Entity { get; private set; }
	}
}
