/*
 * Pushes a rim color override onto the skill target's colorizer at startTime and pops it at
 * endTime, keeping the returned token per target so exactly that override is removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Seltalia.Shared;

namespace  Seltalia.Client {
[AddComponentMenu( "Effects/Visualization: Material Color")]
public class EffectVisualizationMaterialColor : EffectStageHandler {

    [SerializeField] Color color;
    [SerializeField] float rimPower = 3;

	Dictionary<GameObject, ushort> tokens = new Dictionary<GameObject, ushort>();

	public SkillEvent startTime = SkillEvent.Effect;
	public SkillEvent endTime;

	public override void OnEvent( SkillEvent ev ) {
		var targ = esr.Target;
		if( targ == null ) {
			return;
		}
		if( ev == startTime ) {
			// With endTime None the override is pushed as permanent and no token is stored, so
			// this component never pops it.
			var permanent = endTime == SkillEvent.None;
			var t = targ.GetOrAddComponent<GameObjectColorizer>().PushRimColorOverride( this.color, this.rimPower, permanent );
			if( !permanent ) {
				tokens[ targ ] = t;
			}
		}
		ushort token;
		if( ev == endTime ) {
			if( tokens.TryGetValue( targ, out token ) ) {
				tokens.Remove( targ );
				targ.GetOrAddComponent<GameObjectColorizer>().PopRimColorOverride( token );
			}
		}
	}
}
}
