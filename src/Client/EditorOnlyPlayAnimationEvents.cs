/*
 * Component holding an animation clip and a loop flag, defaulting true, with an empty Awake.
 */
using UnityEngine;

namespace Seltalia.Client
{
	[ExecuteInEditMode]
	public class EditorOnlyPlayAnimationEvents : MonoBehaviour
	{
		public AnimationClip clip;
		public bool loop = true;
		
		private
		void Awake ()
		{
		}
	}
}
