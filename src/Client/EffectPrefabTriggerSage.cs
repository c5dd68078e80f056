/*
 * Fires a named trigger variable of the SageController on the same GameObject each time the effect
 * is initialized; Start looks the variable up once, and a missing controller or a name that is not
 * a trigger variable only logs a warning and leaves the effect doing nothing.
 */
using System;
using UnityEngine;
namespace  Seltalia.Client {
using Shared;

using Object = UnityEngine.Object;

[EvilRequireComponent(typeof(SageController))]
[AddComponentMenu("Effects/Prefab: Trigger Sage")]
public class EffectPrefabTriggerSage : EffectVisualizationInit {

	public string triggerName;

	SageInternal.SageTriggerVariable trigger;

	void Start() {
		var s = GetComponent<SageController>();
		if( s == null ) {
			LoggingBase<Object>.Warn( "No SageController component (required by EffectPrefabTriggerSage) on " + gameObject );
		}
		else {
			trigger = s.LibraryRuntime.FindVariable( triggerName ) as SageInternal.SageTriggerVariable;
		}
		if( trigger == null ) {
			LoggingBase<Object>.Warn( "No trigger '" + triggerName + "' configured in " + this + " in the SageController. Ignoring the trigger" );
		}
	}

	public override void OnEffectInit() {
		if( trigger != null ) {
			trigger.Set();
		}
	}
}

}
