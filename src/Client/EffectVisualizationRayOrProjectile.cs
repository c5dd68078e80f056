/*
 * Claims a pooled ray or projectile prefab at createTime at a bone of the source target,
 * initializes its effect components with source, destination and motion settings at detachTime,
 * and releases it at destroyTime or on cancel. When creation and detach are different events, the
 * copy is placed with the flag that matches the later Detach before init. Creation is skipped when
 * both ends are off screen.
 */
using UnityEngine;
using System.Linq;
using Biped;
using Seltalia.Shared;

namespace  Seltalia.Client {
[AddComponentMenu("Effects/Visualization: Ray Or Projectile")]
public class EffectVisualizationRayOrProjectile : EffectStageHandler {

	public GameObject prefab;
	[Indent]
	public AnimationCastEffectTargetEn fromTarget = AnimationCastEffectTargetEn.Caster;
	[Unindent]
	public CommonBonePositionOffset fromPosition;

	[Indent]
	public AnimationCastEffectTargetEn toTarget;
	[Unindent]
	public CommonBonePositionOffset toPosition = new CommonBonePositionOffset() {
		bone = CommonBones.SkillEffektTarget
	};
	[Tooltip("Random radius in m around the target.")]
	[HeaderUnindented("Other")]
	public float scatterRadius;
	public bool followTarget = true;

	[Indent, Header("Timing")]
	public SkillEvent createTime = SkillEvent.Casting;

	public SkillEvent detachTime = SkillEvent.Effect;

	public SkillEvent destroyTime = SkillEvent.Hit;

	public override void OnEvent( SkillEvent ev ) {
		if( ev == createTime ) {
			var master = esr.FindTarget( fromTarget );
			// Without a source object, the skill's target position is tested for visibility
			// instead.
			var obs = master == null ? esr.TargetPosition : master.transform.position;
            if( !GodsCamera.mainCamera.IsPointVisible( obs ) ) {
				var pos = esr.FindTarget( toTarget );
                // An unknown destination never skips creation; only an off-screen source together
                // with a known off-screen destination does.
                if( ( pos != null ) && !GodsCamera.mainCamera.IsPointVisible( pos.transform.position ) ) {
					return;
				}
			}
			var t = CreateTarget();
			t.target = master;
			if( prefab != null ) {
				// The flag is true exactly when detach happens at a separate event, matching the
				// Detach call below.
				t.created = Globals.EffectPool.Claim( prefab, EffectPool.Placement.CommonBone( t.target, fromPosition, createTime != detachTime ));
			}
			else {
				Fail( this, "Visualization prefab not set" );
			}

			this.targets.Add( t );
			// With detachTime None no later event would initialize the copy, so it is initialized
			// right away.
			if( detachTime == SkillEvent.None ) {
				InitEffect( t );
			}
		}
		if( ev == detachTime ) {
			Target t = null;
			for( int i = 0; i < targets.Count; ++i ) {
				// Picks the first entry of this component for the current execution, so an older
				// copy still held for that execution wins over a newer one.
				if( targets[ i ].cookie == this.cookie && targets[ i ].executionId == esr.ExecutionId ) {
					t = targets[ i ];
					break;
				}
			}
            // A missing prefab leaves an entry with no created object, so detach and init are
            // skipped for it.
            if( t != null && t.target != null && t.created != null ) {
				if( createTime != detachTime ) {
					fromPosition.Detach( t.target, t.created );
				}
				InitEffect( t );
			}
		}
		if( ev == destroyTime ) {
			DestroyEffects( this.cookie ); // just destroy my effects, otherwise e.g. a speed buff will destory the hp loss effect spawned by this component
		}
	}

	void InitEffect( Target t ) {
		// CmpAll returns an enumerator that needs disposing, hence the finally block.
		var all = t.created.CmpAll<EffectVisualizationInit>();
		try {
			while( all.MoveNext() ) {
				var c = all.current;
				c.from = t.target;
				c.fromPosition = fromPosition;
				c.to = esr.FindTarget( toTarget );
				c.toPosition = toPosition;
				c.scatterRadius = scatterRadius;
				c.projectileSpeed = esr.ProjectileSpeed;
				c.followTarget = followTarget;
				c.OnEffectInit();
			}
		}
		finally {
			all.Dispose();
		}
	}

	public override void OnCancelEffekt() {
		// With destroyTime None the effect is kept even when the skill is cancelled.
		if( destroyTime != SkillEvent.None ) {
			DestroyEffects( this.cookie );
		}
	}
}
}
