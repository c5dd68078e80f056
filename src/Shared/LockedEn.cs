using Seltalia.Shared;
using Seltalia.Server;

namespace Seltalia.Shared
{
	/// <summary>
	/// Lock level in one byte, from locked for all (0) to unlocked (3).
	/// </summary>
	public enum LockedEn : byte
	{
		 LockedForAll			= 0,
		 LockedForPlayer		= 1,
		 LockedForUnitsInHomeRegion = 2,
		 Unlocked				= 3,
	}
}
