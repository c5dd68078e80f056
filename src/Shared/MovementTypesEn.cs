using System;

namespace Seltalia.Shared
{
	/// <summary>
	/// Byte flags of movement kinds; they can be combined.
	/// </summary>
	[Flags]
    public enum MovementTypesEn : byte
    {
        Normal = 1,
        Pushed = 2, //schieben
        Knocked = 4, //knockback (stun)
        Slapped = 8, //Hits from Goblin Sergeant. Better: like a normal movement, but with different animation
        External = 16, // projectile flying
        ground = Normal,
        knockback = Knocked,
        Floating = External,
        Runs = 32,
        Swims = 64,
        Stopped = 128,
    }
}
