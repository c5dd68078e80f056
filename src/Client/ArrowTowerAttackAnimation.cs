/*
 * Spawns an arrow trail when the tower attacks. After each property sync the helper is asked for
 * an attack trigger; for one, the shoot bone closest to the current partner by Distance2DSq
 * becomes the spawn point. The arrow is handed the partner through OnHitTarget_AttackTarget, and
 * no receiver is required.
 */
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Client {
    class ArrowTowerAttackAnimation : EvilBehaviour, ISynchDataUpdate {
        [SerializeField]
        GameObject arrowTrailPrefab;
        [SerializeField]
        private Transform[] shootBones;
        [SynchFrom(64656, false)]
        GameObject currentAnimationPartner;
        SageControllerHelper helper;
        protected override void EvilAwake() {
            base.EvilAwake();
            this.helper = this.GetOrAddComponent<SageControllerHelper>();
            this.helper.UpdateProperties = this.OnAfterPropertySynch;
        }

        public void OnAfterPropertySynch() {
            // Any value other than -1 counts as an attack.
            if (this.helper.FetchAttackTrigger() != -1) {
                this.Trigger_attack();
            }
        }

        void Trigger_attack() {
            var shootBone = shootBones.MinItem(b => b.transform.position.Distance2DSq(currentAnimationPartner.transform.position));
            var arrow = (GameObject)Instantiate(this.arrowTrailPrefab, shootBone.position, shootBone.rotation);
            arrow.SendMessage("OnHitTarget_AttackTarget", currentAnimationPartner, SendMessageOptions.DontRequireReceiver);
        }
    }
}
