/*
 * Props an animated unit can hold or show, stored as a byte with explicit numbers; None is an
 * alias of Nothing, so both are 0.
 */
using UnityEngine;

namespace Seltalia.Shared {
    public enum AnimationPropsEn : byte
	{
	 	/// <summary>
	 	/// Explicit numbers pin each value, so reordering members changes no stored number.
	 	/// </summary>
	 	Nothing		 	= 0,
	 	Weapon		 	= 1,
	 	PickAxe		 	= 2,
	 	Shovel		 	= 3,
	 	Hammer		 	= 4,
	 	BeerMug		 	= 5,
	 	BackpackGold 	= 6,
	 	Axe		 		= 7,
	 	DumbBell		= 8,
	 	Mana		 	= 9,
	 	AlternativeWeapon	= 10,
	 	Sign_Gold		 	= 11,
	 	Sign_Thirst		 	= 12,
	 	Sign_Gold_Thirst 	= 13,
	 	unused		 		= 14,
	 	Sign_Admiration		 	= 15,
	 	Sign_Gold_Admiration 	= 16,
	 	BlacksmithHammer	 	= 17,
	 	Lever				= 18,
	 	Toolbox				= 19,
	 	Barrel				= 20,
		Sign_Resting		= 21,
		Sign_Gold_Resting	= 22,
	 	None = Nothing,
	}
}
