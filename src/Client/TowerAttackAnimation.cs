/*
 * Animates a tower attack. On Casting it plays the Animation of the shoot hole closest to the
 * target, on Effect it fires a pooled projectile from that hole toward the target with an optional
 * muzzle flash, and on Hit it releases the projectile. Shoot holes are collected from the parent
 * at awake. They are collected again whenever the parent's asset link creates an instance, which
 * reaches this object through a callback forwarder on the parent.
 */
using UnityEngine;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Client
{
    [DisallowMultipleComponent]
    public class TowerAttackAnimation : EffectStageHandler, IAssetLinkCallbacks
	{
		public GameObject projectilePrefab;
		public GameObject muzzleFlashPrefab;

		public CommonBonePositionOffset fromPosition;

	    public float scatterRadius;

	    Animation[] shootHoles;

        GameObject projectile;
	    Transform shootHole;

        void IAssetLinkCallbacks.OnAssetLinkCreated(AssetLink owner, GameObject instance)
        {
            // Replaces the list gathered at awake with the animations of the newly created
            // instance.
            this.shootHoles = instance.transform.GetComponentsInChildren<Animation>();
        }

        protected override void EvilAwake()
        {
            base.EvilAwake();
            if (this.transform.parent != null)
            {
                this.shootHoles = this.transform.parent.GetComponentsInChildren<Animation>();

                var callbackForwarder = this.transform.parent.gameObject.GetOrAddComponent<AssetLinkCallbackForwarder>();
                callbackForwarder.AddUnique(gameObject);
            }
        }

        public override void OnEvent(SkillEvent ev)
		{
            switch (ev)
            {
                case SkillEvent.Casting:
			        // horde ai sometimes cast towers at nothing
			        if (esr.TargetPosition == Vector3.zero)
			        {
			            return;
			        }
			                        
			        if (this.shootHoles == null)
			        {
			            return;
			        }

			        // Distance is the squared 2D distance, e.g. holes 3 and 5 units away score 9
			        // and 25, so the first wins; destroyed holes score float.MaxValue.
			        var nearestShootHole = this.shootHoles.MinItem(shootHole => shootHole == null ? float.MaxValue : shootHole.transform.position.Distance2DSq(esr.TargetPosition));
			        if (!nearestShootHole)
			        {
			            return;
			        }
			        
			        // Remembered for Effect, which does nothing until a Casting has chosen a hole.
			        this.shootHole = nearestShootHole.transform;
			        nearestShootHole.Play();
                    break;

                case SkillEvent.Effect:
			        if(!this.shootHole)
			        {
			            return;
			        }
			    
			        // Only the latest projectile is kept, so Hit releases that one.
			        projectile = Globals.EffectPool.Claim(projectilePrefab, EffectPool.Placement.TransformWS(shootHole.position, shootHole.rotation));
			        
			        var inits = projectile.GetComponents<EffectVisualizationInit>();
			        foreach (var init in inits)
			        {
			            init.from = this.shootHole.gameObject;
			            init.fromPosition = this.fromPosition;
			            init.to = esr.Target;
			            // Each init aims at the SkillEffektTarget bone of the receiver's target,
			            // using this handler's scatter radius and the receiver's projectile speed.
			            init.toPosition = new CommonBonePositionOffset()
			            {
			                bone = CommonBones.SkillEffektTarget
			            };
			            init.scatterRadius = this.scatterRadius;
			            init.projectileSpeed = esr.ProjectileSpeed;
			            init.OnEffectInit();
			        }
			        
			        if(this.muzzleFlashPrefab != null)
			        {
			            Globals.EffectPool.Claim(this.muzzleFlashPrefab, EffectPool.Placement.CommonBone(this.shootHole.gameObject, this.fromPosition, true));
			        }
                    break;

                case SkillEvent.Hit:
                    if (this.projectile != null)
            {
                Globals.ReleaseEffect(this.projectile, EffectPool.ReleaseOptions.Default);
            }
                    break;
            }
        }
    }
}
