using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Seltalia.Shared;

namespace  Seltalia.Client {

public class EffectStageReceiver : EvilBehaviour, EffectStageHandler.IEffectInfo {

    [SynchFrom( 14559, false )] GameObject skillMaster;
    [SynchFrom( 10791, false )] GameObject buffMaster;

    struct ExecutionContext {
        public SkillClient.SkillData data;
        public int executionId; // one caster can execute a skill multiple times concurrently (and concurrent with buffs)
        public bool onlyLoopEffects;
    }

    ExecutionContext context;

    [SynchFrom( 65025, false )]
    float projectileSpeed;

    SkillEvent stage;

    public GameObject Master {
        get {
            return skillMaster ? skillMaster : buffMaster;
        }
    }

    public SkillClient.SkillData Data { get { return context.data; } }

    public GameObject Target {
        get {
            return Data == null ? null : Data.Target;
        }
    }

    public Vector3 TargetPosition {
        get {
            if( Data.Target != null ) {
                return Data.Target.transform.position;
            }
            else {
                return Data.Place.ToVector3Ground();
            }
        }
    }

    public float ProjectileSpeed {
        get {
            return projectileSpeed;
        }
    }

    public int ExecutionId {
        get {
            return context.executionId;
        }
    }

    [RPCTarget]
    public void Init( SkillClient.SkillData data, int executionId, bool loadGame ) {
        this.context.data = data;
        this.context.executionId = executionId;
        this.context.onlyLoopEffects = loadGame;
    }

    EffectStageHandler[] handler;

    public UnityStageChangeEvent OnEffectStageChanged = new UnityStageChangeEvent();

    public GameObject FindTarget( AnimationCastEffectTargetEn e ) {
        switch( e ) {
        case AnimationCastEffectTargetEn.Caster: return Master;
        case AnimationCastEffectTargetEn.Target: return Target;
        }
        return Target;
    }

    protected override void EvilAwake() {
        base.EvilAwake();
        this.handler = GetComponents<EffectStageHandler>();
    }

    [RPCTarget]
    public void TriggerEvent( SkillEvent ev ) {

        #if UNITY_EDITOR
        if( ( transform.parent != null ) && ( transform.parent.GetComponent<SageControllerHelper>() != null ) && transform.parent.GetComponent<SageControllerHelper>().debugLogEvents ) {
            Info( transform.parent, "{0}: {1}.TriggerEvent({2}) with id={3}", Time.frameCount, name, ev, ExecutionId );
        }
        #endif


        if( ( int )ev >= 6 ) {
            // We have only one stage and two directions now, thus using this huristic to look for misordered triggered events.
            // If 'ev' does not match any constellation it won't do anything, i.e. the stage is either about to be initialized and will overwrite 'ev' or it has already ended
            if( this.stage == SkillEvent.Ended || this.stage == SkillEvent.None ) {
                return;
            }
        }

        Assert( this, Master != null, "Cannot trigger event {0} if {1} has no master", ev, this );

        // huristic to detect aborted skills
        if( ev == SkillEvent.Ended && this.stage == SkillEvent.Casting ) {
            // we did not hit -> call destroy for all effects that create and destory in that state
            EffectNeverHits( context.data, context.executionId ); // trigger it locally
        }

        if( ev != SkillEvent.Hit ) {
            this.stage = ev;
        }

        for( int i = 0; i < handler.Length; ++i ) {
            handler[i].OnEvent( ev );
        }

        if( OnEffectStageChanged != null ) {
            OnEffectStageChanged.Invoke( this, ev );
        }
    }

    [RPCTarget]
    public void TriggerOnHit( SkillClient.SkillData data, int executionId ) {
        var backup = this.context;
        Init( data, executionId, false );
        TriggerEvent( SkillEvent.Hit );
        this.context = backup;
    }

    [RPCTarget]
    private void EffectNeverHits( SkillClient.SkillData data, int executionId ) {
        #if UNITY_EDITOR
        if( ( transform.parent != null ) && ( transform.parent.GetComponent<SageControllerHelper>() != null ) && transform.parent.GetComponent<SageControllerHelper>().debugLogEvents ) {
            Info( transform.parent, "{0}: {1}.EffectNeverHits({2}) with id={3}", Time.frameCount, name, data != null ? data.Target + "" : "<null>", executionId );
        }
        #endif

        var backup = this.context;
        Init( data, executionId, false );
        for( int i = 0; i < handler.Length; ++i ) {
            if( handler[i] != null ) {
                handler[i].OnCancelEffekt();
            }
        }
        this.context = backup;
    }

    protected override void EvilDestroy() {
        if( this.context.executionId != 0 ) {
            EffectNeverHits( context.data, context.executionId );
        }

        base.EvilDestroy();
    }



    [RPCTarget]
    public void AddBuffTarget( GameObject target ) {
        var data = new SkillClient.SkillData();
        data.Target = target;
        Init( data, target.GetServerEntityId(), false );

        TriggerEvent( SkillEvent.Preparing );
        TriggerEvent( SkillEvent.Casting );
        TriggerEvent( SkillEvent.Effect );

        target.GetOrAddComponent<OnCombatDamageForwarder>().OnCombatDamageReceived += OnDamage;
    }

    [RPCTarget]
    public void RemoveBuffTarget( GameObject target ) {
        var onCombat = target.GetComponent<OnCombatDamageForwarder>();
        if( onCombat != null ) {
            onCombat.OnCombatDamageReceived -= OnDamage;
        }

        Assert( this, context.data != null, "EffectStageReceiver.RemoveBuffTarget of {0} is missing an AddBuffTarget", this );
        var backup = this.context;

        var data = new SkillClient.SkillData();
        data.Target = target;
        Init( data, target.GetServerEntityId(), false );

        TriggerEvent( SkillEvent.Ended );

        this.context = backup;
    }

    public void OnDamage( GameObject sender, OnCombatDamageArgs a ) {
        if( ( Object )this == null ) {
            sender.GetComponent<OnCombatDamageForwarder>().OnCombatDamageReceived -= OnDamage;
            return;
        }
        var data = new SkillClient.SkillData();
        data.Target = sender;
        TriggerOnHit( data, sender.GetServerEntityId() );
    }
}
}
