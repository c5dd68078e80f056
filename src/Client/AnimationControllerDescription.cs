/*
 * Component holding the RuntimeAnimatorController that an AnimationAssignment is matched against.
 */
using UnityEngine;

namespace Seltalia.Client
{
	public class AnimationControllerDescription : MonoBehaviour
	{
		public RuntimeAnimatorController controller;
	}
}
