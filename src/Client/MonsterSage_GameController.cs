/*
 * Drives a monster's animation graph on the client from values synchronized from the server.
 * Synchronized fields and their change handlers feed OnAfterPropertySynch, which the helper calls
 * after a property update. That method sets the weapon-drawn variable, fires pending attacks,
 * picks the main state through the helper and the monster state through FindMonsterState, chooses
 * a look-at target and triggers gold-fetch variations. DoAwake wires state enter and exit events
 * to prop changes and caches library variables. Awake fills in the helper before calling
 * base.Awake, and DoAwake then relies on that helper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Biped;
using Seltalia.Shared;
using SageInternal;


#region
namespace Seltalia.Client
{
[AddComponentMenu("Sage/Game/MonsterSage_GameController")]
public class MonsterSage_GameController : MonsterSage_BaseController, Biped.IAnimationInterface, IAssetLinkCallbacks, ISynchDataUpdate
{
	#region Fields

	/// <summary>
	/// A nonzero value means drawn. UpdateAnimationProp listens to the same sync id, so the shown
	/// prop switches when this changes.
	/// </summary>
	[SynchFrom(1780)]
	private int weaponDrawn;
	
	[SynchFrom(45806, false)]
	private Pos drinkBeerBarrel;
	[SynchFrom(17024, false)]
	private String playAnimationId;
	[SynchFrom(34377, false)]
	private Transform currentlyBeatingUpWorker;

	[SynchFrom(56758, false)]
	private String currentlyBeatingUpWorkerAnimationId;

	[SynchFrom(49732, false)]
	private Transform currentMotivationVictim;
	[SynchFrom(32969, false)]
	private Boolean activeMotivating;
	[SynchFrom(54190, false)]
	private Boolean fortifyWall;
	[SynchFrom(30264, false)]
	private Boolean isActiveHealing;
	[SynchFrom(34971, false)]
	private PosHead workingLocation;
	[SynchFrom(20094, false)]
	private float currentCarryAmount;
	[SynchFrom(20603, false)]
	public Boolean carried;

	/// <summary>
	/// SlapLater compares this with ServerTime.time, and a time already past marks the next slap as
	/// a first slap.
	/// </summary>
	[SynchFrom(2, false)]
	private float slappedUntil;

	[SynchFrom(43193, false)]
	private String fetchGoldVariation;

	[SynchFrom(33527, false)]
	private Boolean waitBecauseEvilHandIsNear;

	/// <summary>
	/// When set, a dead state is shown as idle while playSpawnAfterResurrect holds, and leaving the
	/// resurrect state forces the special_once blend.
	/// </summary>
	[SerializeField]
	private Boolean hackBlendIntoSpawnAfterDied;

	[SynchFrom(41558, false)]
	private Boolean playSpawnAfterResurrect;

	private EvilShrineClient currentlyResurrectingShrine;

	[SynchFrom(20988, false)]
	private Boolean inFight;

	[SynchFrom(59969, false)]
	private Boolean activeWorking;

	[SerializeField]
	private Boolean keepWorkPropWhileWalking;

	[SerializeField]
	private Transform spineBone;

	[SerializeField]
	private String workStatePrefix;

	/// <summary>
	/// DoAwake builds this by reflection only when workStatePrefix names both a library enum
	/// variable and an enum type. Otherwise it stays null and FindMonsterState skips the work-enum
	/// lookup.
	/// </summary>
	Func<bool> FindWorkStateByEnum;

	private AnimationPropsManager propsManager;

	protected SageFloatVariable weapon_drawn;

	private SageEnumVariable work_sub_state;

	private SageFloatVariable is_carrying_box;

	/// <summary>
	/// Holds the clip names of the fetch_gold variations; a name's position in this array becomes
	/// fetch_gold_variation.
	/// </summary>
	private String[] fetchGoldAllVariations;

	[Sound(LoopAllowEn.NotLooped)]
	public String slapSound;

	float Biped.IAnimationInterface.speed 
	{ 
		get { return helper.PhysicAnimationMod; } 
		set { helper.PhysicAnimationMod = value; }
	}

	private SageControllerHelper helper;

	#endregion

	#region RPCs

	/// <summary>
	/// A null worker does nothing. An empty animation id plays the generic beat_worker trigger;
	/// otherwise the helper triggers the attack with that id.
	/// </summary>
	[SynchFrom(34377, false)]
	private void OnCurrentlyBeatingUpWorker()
	{
		if(currentlyBeatingUpWorker != null)
		{
			if(string.IsNullOrEmpty(currentlyBeatingUpWorkerAnimationId))
			{
				Trigger_beat_worker();
			}
			else
			{
				helper.TriggerAttack(currentlyBeatingUpWorkerAnimationId);
			}
		}
	}

	#region Spawning Hack
	[RPCTarget] // hack if we miss the ressurection animation
	private void HackBlendIntoSpawn()
	{
		main_state = AnimationMainState.idle;
		special_animation = 0;
		IgnoreTransitionTimesForOneFrame();
		ForceState("Default","special_once");
	}
	#endregion


	/// <summary>
	/// A null object, or one without EvilShrineClient, clears the shrine that FindMonsterState
	/// reads. A shrine with a resurrect transform snaps the monster to its position and rotation.
	/// </summary>
	[SynchFrom(24400, false)]
	[SynchFrom(43263, false)]
	private void OnCurrentlyResurrectingShrineChanged(GameObject go)
	{
		currentlyResurrectingShrine = (go == null) ? null : go.GetComponent<EvilShrineClient>();
		if(currentlyResurrectingShrine != null && currentlyResurrectingShrine.ResurrectTransform != null)
		{
			transform.position = currentlyResurrectingShrine.ResurrectTransform.position;
			transform.rotation = currentlyResurrectingShrine.ResurrectTransform.rotation;
		}
	}

	#endregion

	#region updateProp
	/// <summary>
	/// Shows the weapon while in a fight or while the weapon is drawn; otherwise shows the idle
	/// prop. SetIdleProp routes many state-exit events here as well.
	/// </summary>
	[SynchFrom(1780)]
	[SynchFrom(20988, false)]
	private void UpdateAnimationProp()
	{
		if(!inFight && weaponDrawn == 0)
		{
			if(propsManager != null)
			{
				SetProp(propsManager.idleProp);
			}
		}
		else
		{
			SetWeapon();
		}
	}
	#endregion

	#region Variations
	[SynchFrom(17279)]
	void OnServerAnimationAssignmentId(String s)
	{
		// DoAwake in the base class picks the alternative retarget by this name, so it only
		// matters if it is set before DoAwake runs.
		choosenAnimationAssignment = s;
	}
	#endregion

	#region Melee

	/// <summary>
	/// Awake hooks this to the evil hand interaction event. Dead monsters ignore it.
	/// </summary>
	private void Slap()
	{
		if(!GetComponent<CombatClient>().Alive)
		{
			return;
		}
		StartCoroutine(SlapLater());
		EvilHand.MyHand.Slap();
	}

	IEnumerator SlapLater()
	{
		// Captured before the delay so the later update of slappedUntil does not change it.
		// Example: slappedUntil 10 at time 12 counts as a first slap, so helper.HandleSlap is
		// skipped.
		bool firstSlap = slappedUntil < ServerTime.time;
		yield return new WaitForSeconds(0.1f);

		if(!string.IsNullOrEmpty(slapSound))
		{
			SoundManager.PlaySound(gameObject, slapSound);
		}

		EvilHandPickupClient pickup = GetComponent<EvilHandPickupClient>();
		// A picked-up monster gets only the sound, with no physics push and no slap reaction.
		if (pickup != null && pickup.IsPickedUp)
		{
			yield break;
		}

		Camera cam = GodsCamera.mainCamera;
		CharacterPhysics physics = GetComponent<CharacterPhysics>();
		if (physics != null)
		{
			physics.ExecuteSlap(cam);
		}
		if(!firstSlap)
		{
			helper.HandleSlap();
		}
	}
	#endregion

	#region Variations
	public void Awake()
	{
		helper = this.GetOrAddComponent<SageControllerHelper>();
		helper.Trigger_idle_animation = Trigger_idle_animation;
		helper.UpdateProperties = OnAfterPropertySynch;
		// Counts as idle only when both the main state and the monster state are idle.
		helper.IsIdle = () => { return main_state == AnimationMainState.idle && monster_state == MonsterMainState.nothing; };
		helper.SetSpecialAnimation = (float s) => { special_animation = s; };
		helper.SpecialAnimationOnce = Trigger_special_once;
		helper.UpdateAnimationProp = UpdateAnimationProp;
		
		//setup
		propsManager = GetComponent<AnimationPropsManager>();

		//note: this is important because mecanim linked monsters on the client don't need to have a nav agent!
		if(Application.isPlaying) 
		{
			this.GetOrAddComponent<ClientNavAgent>();
		}

		ClientNavAgent navAgent = GetComponent<ClientNavAgent>();
		if(navAgent != null)
		{
			// Converts nav speed into animation speed; a speed of 3 with globalAnimationSpeed 1.5
			// gives walk_speed 2.
			navAgent.OnSetMovementSpeed += (s) => { walk_speed = s / helper.globalAnimationSpeed; };
		}

		// With a pickup component, the interactable is added if missing. Without one, only an
		// existing interactable is used, so a monster with neither gets no slap hook.
		EvilHandInteractableClient client = GetComponent<EvilHandPickupClient>() ? this.GetOrAddComponent<EvilHandInteractableClient>() : GetComponent<EvilHandInteractableClient>();
		if(client != null)
		{
			client.OnEvilHandInteractableBeforeServer += Slap;
		}

		base.Awake();
	}
	#endregion

	public override void DoAwake()
	{
		base.DoAwake();

		helper.LibraryRuntime = LibraryRuntime;

		if(spineBone != null && animationTarget != null)
		{
			// Limits the additive upper-body graph to the spine hierarchy.
			var baseBlendGraph = LibraryRuntime.StateGraphs.FirstOrDefault(s => s.Name == "upper_body_additive"); //hack: use name here
			if(baseBlendGraph != null)
			{
				string path = string.Empty;
				// Builds the path from the spine up to the animation target, putting each parent
				// name in front: Spine under Hips under the target gives "Hips/Spine". If the walk
				// reaches the root without meeting the target, path becomes null and the config is
				// left alone.
				for(Transform iter = spineBone; iter != animationTarget.transform; iter = iter.parent)
				{
					if(iter == null)
					{
						path = null;
						break;
					}

					path = iter.name + ((path == string.Empty) ? string.Empty : "/" + path);
				}

				if(path != null)
				{
					List<SageMixingTransfromConfig> config = baseBlendGraph.MixingTransformConfigs; 
					// Replaces any existing mixing transforms with a single entry for the spine
					// path.
					config.Clear();
					config.Add(new SageMixingTransfromConfig(path, true)); 
					baseBlendGraph.MixingTransformConfigs = config;
				}
			}
		}

		#region props
		attack_Enter += SetWeapon;
		arena_train_Enter += SetWeapon;
		dead_Enter += SetIdleProp;

		fortify_wall_Enter += () => { SetProp(AnimationPropsEn.Hammer); };
		fortify_wall_Exit += SetIdleProp;
		drink_beer_Enter += () => { SetProp(AnimationPropsEn.Barrel); };
		drink_beer_Exit += SetIdleProp;
		work_Enter += () => { SetProp(GetComponent<AnimationPropsManager>().workingProp); };
		// Keeps the work prop after the work state only when keepWorkPropWhileWalking is set, work
		// is active and the monster isn't carried.
		work_Exit += () => { if(!keepWorkPropWhileWalking || !activeWorking || carried) { SetIdleProp(); } };
		staff_room_Enter += () => { SetProp(AnimationPropsEn.DumbBell); };
		staff_room_Exit += SetIdleProp;
		resurrect_Enter += SetNothing;
		heal_hospital_Enter += SetNothing;
		heal_hospital_Exit += SetIdleProp;
		special_once_Exit += SetIdleProp;
		special_loop_Exit += SetIdleProp;
		#endregion
		//attack
		attack_Exit += helper.EnsureAttackTrailDisable;
		arena_train_Exit += helper.EnsureAttackTrailDisable;
		beat_worker_Exit += helper.EnsureAttackTrailDisable;

		onStrike_Enter += helper.UpdateStrikeProp;
		onStrike_Exit += SetIdleProp;
		
		// cache sub state variables
		is_carrying_box = LibraryRuntime.FindVariable("is_carrying_box") as SageFloatVariable;
		weapon_drawn = LibraryRuntime.FindVariable("weapon_drawn") as SageFloatVariable;

		// A prefix of "Miner" looks up the variable "miner_work_sub_state" and the enum type
		// "MinerWorkSubState".
		if(!string.IsNullOrEmpty(workStatePrefix))
		{
			String workStateName = workStatePrefix.ToLower() + "_work_sub_state";
			String workEnumname = workStatePrefix + "WorkSubState";
			work_sub_state = LibraryRuntime.FindVariable(workStateName) as SageEnumVariable;
			this.Assert(work_sub_state != null, "Could not find sage variable " + workStateName + " as working enum type for {0}", gameObject);
			Type enumType = TypeUtils.Get(workEnumname);
			this.Assert(enumType != null, "Could not find enum type " + workEnumname + " as working enum type for {0}", gameObject);
			if(work_sub_state != null && enumType != null)
			{
				// TryFindStateByEnum is generic, so it is closed over the enum type found at
				// runtime and bound to this instance as a Func<bool>.
				var methodInfo = typeof(MonsterSage_GameController).GetMethod("TryFindStateByEnum", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance );
				methodInfo = methodInfo.MakeGenericMethod(new Type[] { enumType });

				this.FindWorkStateByEnum = (Func<bool>)Delegate.CreateDelegate (typeof(Func<bool>), this, methodInfo); 
			}
		}

		#region Carry State
		// The transport sub-state of work shows the toolbox only when the library has the
		// is_carrying_box variable.
		if(is_carrying_box != null)
		{
			SetStateEnteredDelegate("work", "transport", () => { SetProp(AnimationPropsEn.Toolbox); });
			SetStateExitedDelegate("work","transport", SetIdleProp);
		}
		#endregion

		#region Variations


		if(retarget != null)
		{
			// Without a retarget the array stays null, and OnAfterPropertySynch then triggers
			// fetch gold without choosing a variation.
			fetchGoldAllVariations = retarget.GetVariations("fetch_gold", false).Select<SageInternal.SingleClip, string>(s => s.clip.name).ToArray();
		}
		#endregion
	}
	
	void SetIdleProp()
	{
		UpdateAnimationProp();
	}

	void SetWeapon()
	{
		SetProp(AnimationPropsEn.Weapon);
	}

	void SetNothing()
	{
		SetProp(AnimationPropsEn.Nothing);
	}

	void SetProp(AnimationPropsEn prop)
	{
		if(propsManager != null)
		{
			propsManager.SetProps(prop);
		}
	}
	public override void OnAssetLinkCreated(AssetLink owner, GameObject instance)
	{
		base.OnAssetLinkCreated(owner, instance);

		// Finds the first descendant named Spine. If there is none, spineBone becomes null and
		// DoAwake skips the mixing setup.
		GameObject child = instance.GetChildrenRecursive().FirstOrDefault(b => b.name == "Spine");
		spineBone = (child == null) ? null : child.transform;
	}

	public void OnAfterPropertySynch()
	{
		// The deferred awake runs first so the cached variables exist before they are written
		// below.
		if(manualAwake)
		{
			manualAwake = false;
			DoAwake();
		}

		SetWeaponDrawn(weaponDrawn != 0);

		#region Attack

		int attackTrigger = helper.FetchAttackTrigger();
		// -1 means no attack is pending.
		if(attackTrigger != -1)
		{
			attack_animation = attackTrigger;
			Trigger_attack();
		}

		#endregion

		#region hack: spawn-in
		// Read before monster_state is recomputed, so a transition out of resurrect can be
		// detected below.
		bool wasResurrecting = monster_state == MonsterMainState.resurrect;

		helper.BeginHandleIdle();
		// An evil hand nearby forces idle. main_state is set before FindMonsterState because that
		// method reads it.
		AnimationMainState state = waitBecauseEvilHandIsNear ? AnimationMainState.idle : helper.FindState();
		if(hackBlendIntoSpawnAfterDied && playSpawnAfterResurrect && state == AnimationMainState.dead) state = AnimationMainState.idle;
		main_state = state;
		monster_state = FindMonsterState();
		helper.EndHandleIdle();

		if(main_state != AnimationMainState.dead)
		{
			DraggableClient draggable = GetComponent<DraggableClient>();
			if(draggable != null)
			{
				draggable.Hack_NotDead();
			}
		}

		if(hackBlendIntoSpawnAfterDied)
		{
			if(wasResurrecting && monster_state != MonsterMainState.resurrect)
			{
				HackBlendIntoSpawn();
			}
		}

		#endregion

		#region watch
		Transform target = null;
		if(target == null)
		{
			target = currentlyBeatingUpWorker;
		}

		// Look-at priority runs from the worker being beaten, to the motivation victim while
		// motivating, to the camera while the evil hand is near; otherwise there is no target.
		if(target == null && activeMotivating)
		{
			target = currentMotivationVictim;
		}


		if(target == null && waitBecauseEvilHandIsNear)
		{
			target = GodsCamera.mainCamera.transform;
		}

		helper.HandleLookAt(target);	

		#endregion

		#region variations

		#region fetchGold
		if(!string.IsNullOrEmpty(fetchGoldVariation))
		{
			if(fetchGoldAllVariations != null)
			{
				// A name missing from the array gives -1.
				fetch_gold_variation = Array.IndexOf(fetchGoldAllVariations, fetchGoldVariation);
			}
			Trigger_fetch_gold_trigger();
		}
		#endregion

		#endregion

	}

	protected virtual void SetWeaponDrawn(bool weaponDrawn)
	{
		if(weapon_drawn != null) 
		{
			weapon_drawn.Value = weaponDrawn ? 1 : 0;
		}
	}

	/// <summary>
	/// The first matching rule wins, so the order of checks is the priority. The method also writes
	/// is_carrying_box as a side effect.
	/// </summary>
	MonsterMainState FindMonsterState()
	{
		if(helper.carried)
		{
			return MonsterMainState.nothing;
		}

		if(fortifyWall)
		{
			return MonsterMainState.fortify_wall;
		}
		if(isActiveHealing) 
		{
			return MonsterMainState.heal_hospital;
		}
		if(currentlyResurrectingShrine != null) 
		{
			// While a shrine is set, playSpawnAfterResurrect skips the resurrect animation.
			return playSpawnAfterResurrect ? MonsterMainState.nothing : MonsterMainState.resurrect;
		}
		if(activeMotivating && main_state != AnimationMainState.walk)
		{
			return MonsterMainState.work;
		}

		if(is_carrying_box != null)
		{
			is_carrying_box.Value = (currentCarryAmount >= 1.0f) ? 1 : 0;
		}
		if(currentCarryAmount >= 1.0f)
		{
			return MonsterMainState.work;
		}

		// playAnimationId is first parsed as a MonsterMainState name. Failing that, it is parsed
		// as the work sub-state enum, which maps to work.
		if(playAnimationId != null) 
		{ 
			
            MonsterMainState parsedValue;
			if(Enum<MonsterMainState>.TryParse(playAnimationId, out parsedValue))
			{
				return parsedValue;
			}

			if(FindWorkStateByEnum != null && FindWorkStateByEnum())
			{
				return MonsterMainState.work;
			}
		}

		// A nonzero barrel position means drinking.
		if(drinkBeerBarrel != Pos.Zero) return MonsterMainState.drink_beer;
		if(waitBecauseEvilHandIsNear) return MonsterMainState.evil_hand_is_near;

		return MonsterMainState.nothing; 
	}

	/// <summary>
	/// On a match, moves the nav agent to the working location and heading when one is set, then
	/// writes the enum's number into the sub-state variable. Unboxing through object requires the
	/// enum's underlying type to be int.
	/// </summary>
	bool TryFindStateByEnum<T>()
	{
		T parsedValue;
		if(Enum<T>.TryParse(playAnimationId, out parsedValue))
		{
			ClientNavAgent navAgent = GetComponent<ClientNavAgent>();
			if(navAgent != null && workingLocation != PosHead.Zero)
			{
				navAgent.SetServerPosition(workingLocation.Position);
				navAgent.SetArrivalHeading(workingLocation.Heading);
			}
			work_sub_state.Value = (int)(object)parsedValue;
			return true;
		}
		return false;
	}

	bool Biped.IAnimationInterface.supine
	{
		get { return supine; }
		set { supine = value; }
	}
	bool Biped.IAnimationInterface.ragdoll
	{
		get { return ragdoll; }
		set { ragdoll = value; }
	}
}
}
#endregion
