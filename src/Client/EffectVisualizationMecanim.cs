/*
 * Sets a trigger and toggles a bool on the first Animator under the parent transform at configured
 * stage events; both names are hashed once at start.
 */
using UnityEngine;
using Seltalia.Shared;

namespace  Seltalia.Client {

public class EffectVisualizationMecanim : EffectStageHandler {

	public string triggerName;
	public SkillEvent start;
	public SkillEvent stop;
	public string boolName;

	Animator animator;

	int triggerId;
	int boolId;

	public SkillEvent triggerTime = SkillEvent.Effect;

	protected override void EvilStart() {
		base.EvilStart();
		animator = transform.parent.GetComponentInChildren<Animator>();
		triggerId = Animator.StringToHash( triggerName );
		boolId = Animator.StringToHash( boolName );
	}

	public override void OnEvent( SkillEvent ev ) {
		if( animator == null ) {
			return;
		}
		// The three checks are independent, so one event can fire the trigger and set the bool
		// together.
		if( ev == this.triggerTime ) {
			animator.SetTrigger( triggerId );
		}
		if( ev == start ) {
			animator.SetBool( boolId, true );
		}
		if( ev == stop ) {
			animator.SetBool( boolId, false );
		}
	}
}

}
