/*
 * Door lock state in one byte; Open aliases Unlocked, both 0.
 */
using Seltalia.Shared;

namespace Seltalia.Shared{
	public enum DoorStateEn : byte
	{
		 Unlocked		= 0,
		 Locked			= 1,
		 Open = Unlocked,
	}
}
