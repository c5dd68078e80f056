using UnityEngine;

namespace Seltalia.Shared
{
	public static class OwnerExtensions
	{
		/// <summary>
		/// These checks rely on the OwnerEn declaration order. Each pair of bounds has to stay a
		/// contiguous enum range.
		/// </summary>
		public static bool IsAI( this OwnerEn owner ){ return owner >= OwnerEn.AI1 && owner <= OwnerEn.AI16; }
		public static bool IsHuman( this OwnerEn owner ){ return owner >= OwnerEn.Player1 && owner <= OwnerEn.Player4; }
		public static bool IsInvalid( this OwnerEn owner ){ return owner == OwnerEn.Invalid; }
		/// <summary>
		/// Covers AI1 up to and including NeutralMonster, so it leaves out AI16.
		/// </summary>
		public static bool IsAINonNeutral ( this OwnerEn owner ) { return owner >= OwnerEn.AI1 && owner <= OwnerEn.NeutralMonster; }
	}
}
