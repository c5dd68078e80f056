/*
 * Spawns a faction-tinted blood effect on a skill event, but only when the target point is on
 * camera. It resolves the target object and derives a blood color from the faction of that
 * object's owner. It then places projected blood through the gore manager, claims the particle
 * prefab from the effect pool and recolors every particle system in it. Placement follows the same
 * bone-or-world rules as the single-effect handler. The effect is torn down on the destroy event,
 * or on cancel when a destroy event is set.
 */
using Seltalia.Shared;
using UnityEngine;
using System.Security.Cryptography;

namespace Seltalia.Client
{
	[AddComponentMenu("Effects/Visualization: Gore")]
	public class GoreVisualization : EffectStageHandler
	{
		public GameObject prefab;

        public CommonBonePositionOffset position;
        [Indent]
        public AnimationCastEffectTargetEn target;
        [Unindent]
        public bool keepAttached = true;

        public SkillEvent time = SkillEvent.Effect;
		public SkillEvent destroyTime;
        private static GameObject linuxDummy;

	    Color GetBloodColor(GameObject go)
	    {
	        // The owner lookup feeds the player stats; without stats the faction counts as Any and
	        // falls through to plain red.
	        OwnerEn owner = OwnerClient.Get(go);
	        PlayerStatsClient psc = ManagerBehaviour<PlayerStatsClient>.GetInstance(owner, false);
			PlayerFaction faction = psc != null ? psc.CurrentFaction : PlayerFaction.Any;

	        // Four factions have their own tint; any other faction, including Any, gets Color.red.
	        switch (faction)
	        {
	            case PlayerFaction.Hero:
					return new Color(0.5f, 0, 0);
	            case PlayerFaction.Horde:
					return new Color(0.2f, 0, 0);
	            case PlayerFaction.Demon:
					return new Color(0.17536f, 0, 0.30955f);
	            case PlayerFaction.Undead:
					return new Color(0.275f, 0.342f, 0.011f);
	        }
	        return Color.red;
	    }

	    void TintBloodParticle(GameObject instance, Color color)
	    {
	        // The pooled list holds the particle systems found in the instance and its children,
	        // and is returned when the using block ends.
	        using (var pooledPSystem = Shared.ListPool<ParticleSystem>.GetDisposable())
	        {
	            var psystems = pooledPSystem.Value;
				instance.GetComponentsInChildren(psystems);

	            for (int i = 0; i < psystems.Count; i++)
	            {
	                var psystem = psystems[i];
	                // Overwrites the start color of each particle system, nested ones included.
	                psystem.startColor = color;
	            }
	        }
	    }

		void PlaceProjectedBlood(Vector3 origin, Vector3 direction, Color color)
		{
			var roundedParameters = new GoreManager.BloodParameters()
			{
				origin = origin,
				direction = direction,
				color = color
			};
			Globals.GoreManager.PlaceProjectedBlood(roundedParameters);
		}

        public override void OnEvent(SkillEvent ev)
        {
            if (ev == this.time)
            {
                GameObject anim = esr.FindTarget(this.target);

                // Visibility uses the target object's position when there is one, otherwise the
                // receiver's target position; this handler has no option to skip the check.
                var targetPos = anim != null ? anim.transform.position : esr.TargetPosition;
                if (!GodsCamera.mainCamera.IsPointVisible(targetPos))
                {
                    return;
                }

                Target et = CreateTarget();
                et.target = anim;

                // The same color tints both the projected blood and the particle systems.
                var d = GetBloodColor(et.target);
                EffectPool.Placement animplacement;
                
                if (et.target != null)
                {
                    // Projected blood starts 0.7 units above the target's pivot and points
                    // straight down; it is placed only when a target object exists.
                    PlaceProjectedBlood(et.target.transform.position + Vector3.up * 0.7f, Vector3.down, d);
                    animplacement = EffectPool.Placement.CommonBone(et.target, position, keepAttached);
                    if (this.time == SkillEvent.Hit || this.time == SkillEvent.Effect)
                    {
                        // Faces the effect from the master toward the target position, e.g. master
                        // at (0,0,0) and target position (2,0,0) give (2,0,0); this happens only
                        // for the caster's SkillEffektTarget bone and when master and target
                        // differ.
                        if (this.target == AnimationCastEffectTargetEn.Caster && this.position.bone == CommonBones.SkillEffektTarget && this.esr.Master != this.esr.Target)
                        {
                            animplacement.lookVector = esr.TargetPosition - esr.Master.transform.position;
                        }
                    }
                }
                else
                {
                    animplacement = EffectPool.Placement.TransformWS(esr.TargetPosition + position.positionOffset, position.rotationOffset);
                }

                et.created = Globals.EffectPool.Claim(this.prefab, animplacement);

                TintBloodParticle(et.created, d);
                this.targets.Add(et);
            }

            if (ev == destroyTime)
            {
                this.DestroyEffects(this.cookie);
            }
        }

        public override void OnCancelEffekt()
        {
            if (destroyTime != SkillEvent.None)
            {
                this.DestroyEffects(this.cookie);
            }
        }
    }
}
