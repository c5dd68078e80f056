/*
 * At the start event plays the clip on the Animation whose GameObject name matches among the
 * parent's children, and at the stop event stops that component.
 */
using UnityEngine;
using Biped;
using Seltalia.Shared;

namespace  Seltalia.Client {
/**
 * Plays an animation clip on the friendly animation component.
 */
[AddComponentMenu( "Effects/Visualization: Play Animation" )]
public class EffectVisualizationPlayAnimation : EffectStageHandler {

    public AnimationClip clip;
    public string animationComponentName;

    Animation anim;

    public SkillEvent start = Seltalia.Shared.SkillEvent.Effect;
    public SkillEvent stop = Seltalia.Shared.SkillEvent.Ended;

    protected override void EvilStart() {
        base.EvilStart();
        // The first name match wins; if none matches, anim stays null and every event is ignored.
        var anims = transform.parent.GetComponentsInChildren<Animation>();
        for( int i = 0; i < anims.Length; ++i ) {
            if( anims[i].name == animationComponentName ) {
                this.anim = anims[i];
                break;
            }
        }
    }

    public override void OnEvent( SkillEvent ev ) {
        if( this.anim == null || this.clip == null ) {
            return;
        }
        if( ev == start ) {
            anim.Play( clip.name );
        }
        // Stop halts every clip on that Animation, not only this one.
        if( ev == stop ) {
            anim.Stop();
        }
    }
}
}
