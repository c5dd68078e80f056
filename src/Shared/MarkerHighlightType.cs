/*
 * Highlight kind for a marker: none, digging, filling, room, or custom.
 */
namespace Seltalia.Shared
{
    public enum MarkerHighlightType : byte
    {
		None,
		Digging,
		Filling,
		Room,
		Custom
    }
}
