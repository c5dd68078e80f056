/*
 * On Start, moves the legacy Animation's default clip and the Animator's current base-layer state
 * to a random point, then removes itself so this runs once per object.
 */
using UnityEngine;

public class RandomStart : MonoBehaviour
{
	void Start()
	{
		var animation = gameObject.GetComponent<Animation>();
		if( animation != null && animation.clip != null ) {
			// For example, a value of 0.25 on a 4-second clip starts playback at 1 s.
			animation[animation.clip.name].time = RandomUtil.NextFloat()*animation.clip.length;
		}

		var animator = gameObject.GetComponent<Animator>();
		if( animator != null ) {
			var layerIndex = 0;
			var currentState = animator.GetCurrentAnimatorStateInfo( layerIndex );
			var stateShortNameHash = currentState.nameHash;
			if( stateShortNameHash != 0 ) {
				animator.Play( stateShortNameHash, layerIndex, RandomUtil.NextFloat());
			}
		}

		DestroyImmediate(this);
	}
}
