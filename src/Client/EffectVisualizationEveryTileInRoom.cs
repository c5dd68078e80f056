/*
 * At the time event, claims one pooled copy of the prefab at the center of each tile of the room
 * the skill target stands in, shifted by the configured offsets, and initializes each copy with
 * the target as both ends; all copies are released together at destroyTime or on cancel.
 */
using System.Linq;
using UnityEngine;
using SeltaliaAsync.Evil;
using Seltalia.Shared;

namespace  Seltalia.Client {
[AddComponentMenu( "Effects/Visualization: Every Tile In Room")]
public class EffectVisualizationEveryTileInRoom : EffectStageHandler {

	public GameObject prefab;
	public CommonBonePositionOffset position;

    public SkillEvent time = SkillEvent.Effect;
	public SkillEvent destroyTime;

	public override void OnEvent( SkillEvent ev ) {
        if( ev == time) {
			var master = esr.FindTarget( AnimationCastEffectTargetEn.Target );
			// A missing target or no room at its tile spawns nothing.
			var room = master == null ? null : RoomClient.Get( master.transform.position.ToTile() );
			if( room != null ) {
				foreach( var t in room.Tiles ) {
					var tt = CreateTarget();
					tt.target = master;
					var pl = EffectPool.Placement.TransformWS( t.Center.ToVector3Floor() + position.positionOffset, position.rotationOffset );
					tt.created = Globals.EffectPool.Claim( prefab, pl );
					tt.created.GetOrAddComponent<RendererController>();
					this.targets.Add( tt );
					InitEffect( tt );
				}
			}
		}
		// Checked after spawning, so if time and destroyTime are the same event the new copies are
		// released right after creation.
		if( ev == destroyTime ) {
			DestroyEffects( this.cookie );
		}
	}

	void InitEffect( Target t ) {
        foreach( var c in t.created.GetComponents<EffectVisualizationInit>() ) {
			c.from = t.target;
			c.fromPosition = null;
			c.to = t.target;
			c.toPosition = c.fromPosition;
			c.scatterRadius = 0;
			c.projectileSpeed = 0;
			c.OnEffectInit();
		}
	}

	public override void OnCancelEffekt() {
		// With destroyTime None the copies are kept even when the skill is cancelled.
		if( destroyTime != SkillEvent.None ) {
			DestroyEffects( this.cookie );
		}
	}
}
}
