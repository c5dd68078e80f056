/*
 * Drives a worker character's client-side animation from fields synchronized from the server.
 * Awake hands callbacks to a SageControllerHelper, adds navigation and hand-interaction components
 * in play mode, and hooks state enter and exit events so the held prop changes with the animation.
 * After each synch, OnAfterPropertySynch picks a worker sub-state by a fixed priority, lets the
 * helper pick the main state, and sets a look-at target. While transporting, it chooses the
 * carried prop and attaches a carried loot bag to a bone. A hand slap adds a delayed sound, a
 * physics push and, on repeat slaps, helper slap handling.
 */
using Biped;
using Seltalia.Shared;
using System;
using System.Collections;
using UnityEngine;
using Seltalia.Client;

namespace Seltalia.Client { 
	[AddComponentMenu("Sage/Game/WorkerSage_GameController")]
	public class WorkerSage_GameController : WorkerSage_BaseController, IAnimationInterface, ISynchDataUpdate {
        /// <summary>
        /// Fields marked SynchFrom are filled from synchronized data, and FindWorkerState and
        /// FindCorrectTrasportProp read them after each synch.
        /// </summary>
        [SynchFrom(17024, false)]
        private string playAnimationId;
        [SynchFrom(7548, false)]
        private Transform praiseTowards;
        [SynchFrom(17209, false)]
        private bool isDiggingStone;
        [SynchFrom(6073, false)]
        private bool isDiggingGold;
        [SynchFrom(55026)]
        private float transportCurrencyAmount;
        [SynchFrom(42570)]
        private string transportCurrencyType;
        [SynchFrom(20094)]
        private float productionCarryAmount;
        [SynchFrom(64532, false)]
        private float currencyCarryingAmount;
        [SynchFrom(36942, false)]
        private float buildGimmickCarryingAmount;
        [SynchFrom(19541, false)]
        private string currencyCarryResourceType;
        [SerializeField,Sound(LoopAllowEn.NotLooped)]
        private string soundStartOfTransport;
        [SynchFrom(28522)]
        private LootClient carriedLootbag;
        /// <summary>
        /// Holds the loot bag object that HandleAttachedPropVisibility last acted on, so attaching
        /// and detaching happen only when the carried bag changes.
        /// </summary>
        GameObject carriedLootCache;
        [SynchFrom(9644, false)]
        private bool buildingGimmick;
        [SynchFrom(25818, false)]
        private bool activeHealing;
        [SynchFrom(33496, false)]
        private bool activelyCleaning;
        /// <summary>
        /// SlapLater compares this with ServerTime.time to tell a first slap from a repeat one.
        /// </summary>
        [SynchFrom(2, false)]
        private float slappedUntil;
        [Sound(LoopAllowEn.NotLooped)]
		public string slapSound;
        [SynchFrom(64262, false)]
        private bool isActiveFilling;
        [SynchFrom(33527, false)]
        private bool waitBecauseEvilHandIsNear;
        LookAtTarget lookAt;
        private SageControllerHelper helper;
        public CommonBonePositionOffset transportPosition = new CommonBonePositionOffset { bone = CommonBones.RightWeaponBone };
        /// <summary>
        /// Animation speed is stored in the helper's PhysicAnimationMod, while supine and ragdoll
        /// forward to the base controller's fields.
        /// </summary>
        float IAnimationInterface.speed {
            get { return helper.PhysicAnimationMod; }
            set { helper.PhysicAnimationMod = value; }
        }
        bool IAnimationInterface.supine {
            get { return supine; }
            set { supine = value; }
        }
        bool IAnimationInterface.ragdoll {
            get { return ragdoll; }
            set { ragdoll = value; }
        }
        AnimationPropsManager propsManager;
        [SerializeField]
        bool hackBlendIntoSpawnAfterDied = false;    
        void Awake() {
            // Callbacks go to the helper before base.Awake, and LibraryRuntime is copied only
            // after base.Awake, so the helper receives whatever base.Awake leaves there.
            helper = this.GetOrAddComponent<SageControllerHelper>();
            helper.UpdateProperties = this.OnAfterPropertySynch;
            helper.Trigger_idle_animation = this.Trigger_idle_animation;
            // Counts as idle only when the main state is Default and the sub-state is nothing.
            helper.IsIdle = () => main_state == AnimationMainState.Default && worker_state == WorkerAnimationSubState.nothing;
			helper.SetSpecialAnimation = (float s)=> special_animation = s;
            helper.SpecialAnimationOnce = this.Trigger_special_once;

            propsManager = GetComponent<AnimationPropsManager>();
			lookAt = this.GetOrAddComponent<LookAtTarget>();

			// Outside play mode these components are not added, so the lookups below find them
			// only if already present; the null checks cover that case.
			if(Application.isPlaying){
				this.GetOrAddComponent<ClientNavAgent>();            
            	this.GetOrAddComponent<EvilHandInteractableClient>();
			}
			
			var agent = GetComponent<ClientNavAgent>();
			if(agent != null){
				// The agent's speed is divided by the global animation speed, so a speed of 3 with
				// globalAnimationSpeed 1.5 gives walk_speed 2.
				agent.OnSetMovementSpeed += (s) => walk_speed = s / helper.globalAnimationSpeed;
			}
			var interactable = GetComponent<EvilHandInteractableClient>();
			if(interactable != null){
				// Slap runs on the client before the interaction reaches the server.
				interactable.OnEvilHandInteractableBeforeServer += Slap;
            }
            base.Awake();
            helper.LibraryRuntime = base.LibraryRuntime;

            // Leaving special, brewery, transport, build, dig or pray states, and entering dead,
            // puts the idle prop back.
            special_loop_Exit += SetIdleProp;
            special_once_Exit += SetIdleProp;
            dead_Enter += SetIdleProp;
            brewery_Exit += SetIdleProp;

            // On entering transport the bag is attached first, then the prop is chosen and the
            // start sound played; on exit the bag is detached only if carriedLootbag has changed
            // since the last call.
            transport_Enter += HandleAttachedPropVisibility;
            transport_Enter += SetCorrectTransportProp;
            transport_Enter += () => Sound(soundStartOfTransport);
            transport_Exit += SetIdleProp;
            transport_Exit += HandleAttachedPropVisibility;

            build_trap_Enter += () => SetProps(AnimationPropsEn.Hammer);
            build_trap_Exit += SetIdleProp;

            dig_Exit += SetIdleProp;

            pray_Enter += () => SetProps(AnimationPropsEn.Nothing);
            pray_Exit += SetIdleProp;

            fill_Enter += () => SetProps(AnimationPropsEn.Weapon);
            
            dig_Enter += () => SetProps(AnimationPropsEn.Weapon);


            if (hackBlendIntoSpawnAfterDied) {
                special_animation = 0;
                base.ForceState("Default", "special_once", 0);
            }
		}

        private void Sound(string s) {
            if (!string.IsNullOrEmpty(s)) {
                SoundManager.PlaySound(gameObject, s);
            }
        }

        private void SetIdleProp() {
	        if (propsManager != null) {
	            propsManager.SetProps(propsManager.idleProp);
	        }
	    }

        void SetCorrectTransportProp() {
            SetProps(FindCorrectTrasportProp());
        }

        /// <summary>
        /// Production carry wins outright with a Barrel. Otherwise the resource type comes from
        /// transportCurrencyType, is replaced by the loot bag's type, and falls back to the
        /// currency carry type, then to Workshop when carrying gimmick parts. A Beer loot bag gives
        /// Nothing because the bag itself is shown, while Beer without a bag gives Barrel.
        /// </summary>
        private AnimationPropsEn FindCorrectTrasportProp() {
            if (productionCarryAmount > 0) return AnimationPropsEn.Barrel;

            var resourceType = transportCurrencyType;
            if (carriedLootbag != null) resourceType = carriedLootbag.LootResourceType;
            if (resourceType == null && currencyCarryingAmount > 0) resourceType = currencyCarryResourceType;
            if (resourceType == null && buildGimmickCarryingAmount > 0) resourceType = "Workshop";

            if (resourceType == "Treasure") return AnimationPropsEn.BackpackGold;
            if (resourceType == "Spell") return AnimationPropsEn.Mana;
            if (resourceType == "Workshop") return carriedLootbag != null ? AnimationPropsEn.Nothing : AnimationPropsEn.Toolbox;
            if (resourceType == "Beer") return carriedLootbag != null ? AnimationPropsEn.Nothing : AnimationPropsEn.Barrel;
            return AnimationPropsEn.Nothing;
        }

        /// <summary>
        /// A changed bag first restores the old bag's renderers, detaches it and stops its move
        /// coroutine; Treasure and Spell bags are then hidden, since their BackpackGold and Mana
        /// props stand in for them, and other bags are attached and moved into place.
        /// </summary>
        void HandleAttachedPropVisibility() {
            var bag = carriedLootbag != null ? carriedLootbag.gameObject : null;

            if(carriedLootCache == bag) {
                return; // nothing changed
            }
            else if (carriedLootCache != null) {
                carriedLootCache.SetRenderersVisible(true);
                transportPosition.Detach(gameObject, carriedLootCache);
                carriedLootCache = null;
                // A coroutine started by name in Unity has to be stopped by the same name, which
                // matches the StartCoroutine call below.
                StopCoroutine("SlerpCarriedLootBag");
            }
            carriedLootCache = bag;
            if (carriedLootCache != null) {
                if (carriedLootbag.LootResourceType == "Treasure" ||
                    carriedLootbag.LootResourceType == "Spell") {
                    carriedLootCache.SetRenderersVisible(false);
                }
                else {
                    StartCoroutine("SlerpCarriedLootBag");
                }
            }
        }

        /// <summary>
        /// The bag is attached to the bone, then moved to the offsets over 0.3 seconds by stepping
        /// the inner enumerator and passing on each value it yields.
        /// </summary>
        IEnumerator SlerpCarriedLootBag() {
            var go = carriedLootbag.gameObject;
            transportPosition.Attach(gameObject, go);

            // do actual animation
            var anim = go.transform.LocalMoveTo(transportPosition.positionOffset, transportPosition.rotationOffset, 0.3f);
            while (anim.MoveNext()) yield return anim.Current;

            yield break;
        }

		void SetProps(AnimationPropsEn prop) {
			if(propsManager != null) {
				propsManager.SetProps(prop);
			}
		}
        
        /// <summary>
        /// Dead workers ignore slaps; otherwise the hand's own slap plays at once while the
        /// worker's reaction is delayed.
        /// </summary>
        void Slap() {
            if (!GetComponent<CombatClient>().Alive) return;
            StartCoroutine(SlapLater());
            EvilHand.MyHand.Slap();            
        }

        IEnumerator SlapLater() {
            // Taken before the wait: the slap is first when slappedUntil has already passed, and
            // only repeat slaps reach helper.HandleSlap.
            var firstSlap = slappedUntil < ServerTime.time;
            yield return new WaitForSeconds(0.1f);

            if (!string.IsNullOrEmpty(slapSound)) {
                SoundManager.PlaySound(gameObject, slapSound);
            }

            var cam = GodsCamera.mainCamera;
            var physics = GetComponent<CharacterPhysics>();
            if (physics != null) {
                physics.ExecuteSlap(cam);                
            }
            if (!firstSlap) {
                helper.HandleSlap();
            }
        }

        [Obsolete("If you want to use this ask Morgan first.")]
        void DeactivateGravityAndCollisions(Transform t) {
			var comps = t.GetComponentsInChildren<Rigidbody>();
			foreach (var comp in comps) {
				comp.useGravity = false;
				comp.detectCollisions = false;
				var joint = comp.GetComponent<ConfigurableJoint>();
				if (joint != null) {
					joint.angularXMotion = joint.angularYMotion = joint.angularZMotion = ConfigurableJointMotion.Free;
				}
			}	
		}

		public void OnAfterPropertySynch() {
			helper.BeginHandleIdle();
			{
				// Both states are set between BeginHandleIdle and EndHandleIdle. evil_hand_is_near
				// forces the Default main state instead of the helper's choice.
				worker_state = FindWorkerState();
				main_state = worker_state == WorkerAnimationSubState.evil_hand_is_near 
					? AnimationMainState.Default  
					: helper.FindState();
			}
			helper.EndHandleIdle();

			// The praise target comes first, then the main camera while the hand is near;
			// otherwise the helper gets null.
			var target = praiseTowards;
			if(target == null && waitBecauseEvilHandIsNear) { 
                target = GodsCamera.mainCamera.transform;
			}
			helper.HandleLookAt(target);
		}

		/// <summary>
		/// Checks run in priority order: being carried beats everything, then healing, cleaning,
		/// filling, building, digging and any carrying. So a worker digging gold while holding a
		/// loot bag gets dig.
		/// </summary>
		WorkerAnimationSubState FindWorkerState(){            

            if(helper.carried) {
                return WorkerAnimationSubState.nothing;
            }
            if (activeHealing) {
                return WorkerAnimationSubState.admire;
            }
            if (activelyCleaning) {
                return WorkerAnimationSubState.brew1;
            }
            if (isActiveFilling) {
                return WorkerAnimationSubState.fill;
            }
            if (buildingGimmick) {
                return WorkerAnimationSubState.build_trap;
            }
            if (isDiggingGold || isDiggingStone) {
                return WorkerAnimationSubState.dig;
            }
            if (
                transportCurrencyAmount > 0 || carriedLootbag != null || productionCarryAmount > 0 || currencyCarryingAmount > 0 || buildGimmickCarryingAmount > 0
            ) {
                return WorkerAnimationSubState.transport;
            }

            WorkerAnimationSubState enumVal;
            // playAnimationId applies only when no work or carry flag is set, and only if it
            // parses as a WorkerAnimationSubState name.
            if (playAnimationId != null && Enum<WorkerAnimationSubState>.TryParse(playAnimationId, out enumVal)) {
                return enumVal;
            }

            if (praiseTowards != null) {
                return WorkerAnimationSubState.pray;
            }

            if (waitBecauseEvilHandIsNear){
                return WorkerAnimationSubState.evil_hand_is_near;
            }
        
            return WorkerAnimationSubState.nothing;

		}
	}

}
