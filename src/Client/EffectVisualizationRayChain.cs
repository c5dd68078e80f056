using UnityEngine;
using System.Linq;
using Biped;
using Seltalia.Shared;

namespace  Seltalia.Client {
[AddComponentMenu("Effects/Visualization: Ray Chain")]
public class EffectVisualizationRayChain : EffectStageHandler {

	public GameObject prefab;
	[Indent]
	public AnimationCastEffectTargetEn fromTarget = AnimationCastEffectTargetEn.Caster;
	[Unindent]
	public CommonBonePositionOffset fromPosition;

	[SynchFrom(250)]
	[Unindent]
	GameObject[] choosenTargets;

	[Indent, Header("Timing")]
	public SkillEvent createTime = SkillEvent.Casting;
	public SkillEvent destroyTime = SkillEvent.Hit;

	public override void OnEvent( SkillEvent ev ) {
		// if we have more island with several chains, we may need a switch in timing for the different classes
		if( ev == createTime ) {
			// Creates the chain effect at the source's position; the target entry is recorded even
			// when no prefab is set.
			var t = CreateTarget();
			t.target = esr.FindTarget( fromTarget );
			if( prefab != null ) {
				t.created = Globals.EffectPool.Claim( prefab, EffectPool.Placement.TransformWS( t.target.transform.position, Quaternion.identity ) );
			}
			else {
				Fail( this, "Visualization prefab not set" );
			}
			this.targets.Add( t );

			foreach( var c in t.created.GetComponents<EffectVisualizationInit>() ) {
				c.from = t.target;
				c.fromPosition = fromPosition;
				// The far end is always the skill target's effect bone, whatever fromTarget is.
				c.to = esr.FindTarget( AnimationCastEffectTargetEn.Target );
				c.toPosition = new CommonBonePositionOffset() {
					bone = CommonBones.SkillEffektTarget
				};
				c.projectileSpeed = esr.ProjectileSpeed;
                var cmpAll = c as EffectVisualizationInitMultiTarget;
                if( cmpAll != null ) {
                    // Only multi-target init components get the synchronised target list; others
                    // see just from and to.
                    cmpAll.allTargets = choosenTargets;
                }
                c.OnEffectInit();
			}
		}
		if( ev == destroyTime ) {
			// Only releases entries with this component's cookie and the current execution id.
			DestroyEffects( this.cookie ); // just destroy my effects, otherwise e.g. a speed buff will destory the hp loss effect spawned by this component
		}
	}
}
}
