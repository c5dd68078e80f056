/*
 * At the time event, runs a coroutine that moves and/or scales the object picked by objectToMove
 * toward a bone position on another target over duration seconds, then writes the final values.
 * The destination is read again each frame, so a moving target is followed. Ragdoll force on the
 * moved object is switched off before the move starts.
 */
using System;
using System.Collections;
using UnityEngine;
using Seltalia.Shared;

namespace  Seltalia.Client {

[AddComponentMenu( "Effects/Visualization: Move And Scale Object" )]
class EffectVisualizationMoveAndScaleObject : EffectStageHandler {

    public AnimationCastEffectTargetEn objectToMove;
    public CommonBonePositionOffset targetPosition;
    [Indent]
    public AnimationCastEffectTargetEn target;
    public Vector3 targetScale;
    public SkillEvent time = Seltalia.Shared.SkillEvent.Effect;
    public float duration = 0.5f;

    [Space( 5 )]
    public bool move = true;
    [Unindent]
    [Space( 5 )]
    public bool scale = true;

    public override void OnEvent( SkillEvent ev ) {
        if( ev == time ) {
            StartCoroutine( MoveAndScale() );
        }
    }

    IEnumerator MoveAndScale() {
        var go = esr.FindTarget( this.objectToMove );
        if( go == null ) {
            Warn( this, "Could not find target '{0}' to move", objectToMove );
            yield break;
        }
        var positionTarget = esr.FindTarget( this.target );
        if( positionTarget == null ) {
            Warn( this, "Could not find positionTarget '{0}' to move", target );
            yield break;
        }
        var tr = go.transform;
        var startPosition = tr.position;
        var startScale = tr.localScale;
        // Only objects with CharacterPhysics are affected, and the force is not switched back on
        // here.
        var cp = tr.GetComponent<Biped.CharacterPhysics>();
        if( cp != null ) {
            cp.DisableRagdollForce();
        }
        // t is divided by duration, so the interpolation factor runs from 0 to 1 over the whole move
        // and the object ends at the target.
        for( float t = 0; t < duration; t += Time.deltaTime ) {
            // The object can be destroyed during the move; the implicit bool check on the
            // destroyed transform ends the coroutine.
            if( !tr ) {
                yield break;
            }
            if( scale ) {
                // Slerp blends scale vectors by direction and length, unlike the component-wise
                // Lerp used for position.
                tr.localScale = Vector3.Slerp( startScale, targetScale, t / duration );
            }
            if( move ) {
                tr.position = Vector3.Lerp( startPosition, targetPosition.GetPosition( positionTarget, CommonBones.None ), t / duration );
            }
            yield return null;
        }
        // The loop exits with t just under duration, e.g. duration 0.5 with frames at 0.48 then
        // 0.51, so the exact end values are written here.
        if( tr ) {
            if( scale ) {
                tr.localScale = targetScale;
            }
            if( move ) {
                tr.position = targetPosition.GetPosition( positionTarget, CommonBones.None );
            }
        }
    }
}
}
