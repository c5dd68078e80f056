/*
 * Evil hand rune actions: room types, then dig, fill, demolish and pickup, with Nothing last.
 */
namespace Seltalia.Shared{
	public enum EvilHandRunes
	{
		Room_Workshop,
		Unused1,
		Unused2,
		Room_Empty,
		Room_Armory,
		Room_Brewery,
		Room_Library,
		Room_Hospital,
		Dismiss,
		Room_Treasury,
		Room_GuardRoom,
		Room_Arena,
		Dig,
		Fill,
		Demolish,
		Pickup,
		Nothing
	}
}
