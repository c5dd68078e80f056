using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Seltalia.Shared;
namespace  Seltalia.Client {
public abstract class EffectStageHandler : EvilBehaviour {

    [Serializable]
    public class Target {
        public int executionId;
        public GameObject target; // Do not set lots of references, just the ones you need.
        public GameObject created;
        public int cookie; // only destroy the effects of the same cookie, this allows for non self destroing effect in between self destroying ones
    }

    protected List<Target> targets = new List<Target>();

    static int lastCookie;

    public interface IEffectInfo {
        GameObject FindTarget( AnimationCastEffectTargetEn e );
        Vector3 TargetPosition { get; }
        GameObject Master { get; }
        // Just for projectiles and buffs, skills do not have this while preparing/casting
        GameObject Target { get; }
        // ditto
        float ProjectileSpeed { get; }
        // Runtime id of currently active skill/buff
        int ExecutionId { get; }
    }

    protected IEffectInfo esr;

    protected int cookie;

    protected Target CreateTarget() {
        Target ret = new Target();
        ret.cookie = cookie;
        ret.executionId = esr.ExecutionId;
        return ret;
    }

    protected override void EvilAwake() {
        base.EvilAwake();
        esr = UtilsClient.GetOrAddComponent<EffectStageReceiver>( this );
        cookie = ++lastCookie;
    }

    public virtual void OnEvent( SkillEvent ev ) {}
    public virtual void OnCancelEffekt() {} // visual effect was canceld due to an animation thrigger of the entity that executes the skill

    protected void DestroyEffects( int cookie ) {
        for( int i = targets.Count-1; i >= 0; i-- ) {
            if( targets[ i ].executionId == esr.ExecutionId ) {
                if( cookie < 0 || targets[ i ].cookie == cookie ) {
                 Globals.ReleaseEffect( targets[ i ].created  );
                    targets.RemoveAt( i );
                }
            }
        }
    }

    #if UNITY_EDITOR
    public void _Editor_Init( IEffectInfo esr ) {
        this.esr = esr;
    }

    public List<Target> _Editor_GetTargets() {
        return targets;
    }

    #endif
}
}
