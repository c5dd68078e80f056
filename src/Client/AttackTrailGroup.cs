/*
 * Unity component that only stores an AttackTrailGroupEn value per object.
 */
using UnityEngine;

namespace Seltalia.Client {
	public class AttackTrailGroup : EvilBehaviour {

		public AttackTrailGroupEn Group;
	}
}
