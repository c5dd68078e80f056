/*
 * Pairs an aspect with a percentage damage bonus and converts it to and from text of the form
 * Aspect:+value%.
 */
using System;
using UnityEngine;

namespace Seltalia.Shared {
	
	[System.Serializable]
	public struct DamageAspect {
		public float DamageBonus;
		public Aspect Aspect;

		public override string ToString() {
			return Aspect + ":" + (DamageBonus >= 0 ? "+" : "-") + FloatExtensions.ToString(DamageBonus, 2) + "%";
		}

		/// <summary>
		/// Drops the final character, the percent sign, so Armor:+12.50% yields +12.50. Unknown
		/// aspects become Armor, unparsable numbers become 0, and text with no colon gives the
		/// default value.
		/// </summary>
		public static DamageAspect Parse(string s) {
			int index = s.IndexOf(':');
			if(index == -1) {
				return default(DamageAspect);
			}
			Aspect aspect;
			if(!Enum<Aspect>.TryParse(s.Substring(0, index), out aspect)) {
				aspect = Aspect.Armor;
			}

			float value;
			string vputString = s.Substring(index + 1, s.Length - index - 2);
			if(!float.TryParse(vputString, out value)) {
				value = 0;
			}
			return new DamageAspect{Aspect = aspect, DamageBonus = value};
		}
	}
}
