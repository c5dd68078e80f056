/*
 * Runs a unit's fighting behaviour on the server: it decides when to enter a fight, which enemy to
 * target and which skill to cast on each brain step. InstallFightTransition hooks thoughts onto
 * another activity that poll ShouldStartFight and hand control to this activity; a periodic scan
 * keeps Combat's enemy list current through HandlePossibleEnemy and IsEnemy. While pushed, Perform
 * re-picks the target through TryFindTarget and DoTryFindTarget, then tries moving away from a
 * hit, scaring a worker, and FindSkillAndData in that order. OnPush and OnPop pair increments,
 * decrements and whiteboard offers that must stay balanced.
 */
using Seltalia.Shared;
using SeltaliaAsync.Evil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(Combat))]
	[Once]
	public class FightActivity : Activity, IActivityPerform, IBrainDescription
	{
		#region Part I: Editor Fields
		#region Target
		[Persist,Hidden]
		public Combat Target;
		#endregion TargetGroup

		#region Attack
		[Constant, Persist]
		public float RaidSpawnToughness;
		/// <summary>
		/// Role name offered on the raid whiteboard and the owner whiteboard while fighting and
		/// removed again in OnPop; an empty value skips both.
		/// </summary>
		[Persist, Choices("_EditorGetRoles")]
		public string Role;
		[Persist]
		public bool debugLog;

		/// <summary>
		/// Supplies the editor choices for Role as fixed strings; the property argument is not
		/// read.
		/// </summary>
		public static IEnumerable<string> _EditorGetRoles(IPropertyAccess property)
		{
			yield return "Tank";
			yield return "Healer";
			yield return "DamageDealer";
		}
		#endregion AttackGroup

		#region Internal
		[Persist, Hidden]
		float combatStartedAt;
		[Persist, Hidden]
		bool allowMoveAwayWhenHit;
		[Persist, Hidden]
		float dontMoveAwayUntil;
		/// <summary>
		/// Periodic thought on the host activity that checks every 0.2 seconds whether a fight
		/// should start; null means no transition is installed.
		/// </summary>
		[Persist, Hidden]
		Thought startFightThought;
		/// <summary>
		/// One-shot companion of startFightThought that checks once without a period and then
		/// disposes itself; it may already be null while startFightThought is still set.
		/// </summary>
		[Persist, Hidden]
		Thought startFightThoughtInvariant;
		#endregion Internal
		#endregion Part I

		#region Part II: Code
		#region Events
		/// <summary>
		/// Each getter builds a new registrar bound to this activity and event name.
		/// FightStartGlobal has no owner and carries the fighting entity as its argument.
		/// </summary>
		public EventRegistrar OnNewCommand
		{
			get { return new EventRegistrar(this, "OnNewCommand"); }
		}
		public static EventRegistrar<EventManager.SenderOnly<Entity>, Entity> FightStartGlobal
		{
			get { return new EventRegistrar<EventManager.SenderOnly<Entity>, Entity>(null, "FightStartGlobal"); }
		}
		public EventRegistrar FightStart
		{
			get { return new EventRegistrar(this, "FightStart"); }
		}
		public EventRegistrar FightEnded
		{
			get { return new EventRegistrar(this, "FightEnded"); }
		}
		#endregion Events

		#region State
		private Combat Combat;

		[NonSerialized]
		protected ServerAnimation Controller;

		[NonSerialized]
		protected Attack Attack;

		[NonSerialized]
		protected SkillMaster SkillMaster;

		[NonSerialized]
		protected RtsControlledActivity Rts;

		[Hidden, Persist]
		[BuffableAttribute]
		public List<Combat> TauntedBy = new List<Combat>();

		[Constant, Persist]
		public int LeaderPriority = 50;

		/// <summary>
		/// Reference-counted flag read as a bool in TryFindTarget and IsEnemy; while set, a
		/// still-valid enemy Target is kept and skips the distance-based checks in IsEnemy.
		/// </summary>
		[Persist, Hidden]
		readonly RefCountedBool preventTargetSwitch = new RefCountedBool();
		public RefCountedBool PreventTargetSwitch { get { return preventTargetSwitch.With(this, "PreventTargetSwitch"); } }

		/// <summary>
		/// Mirrors whether the start-fight thoughts are unlocked; only the AllowToStartFight setter
		/// changes it.
		/// </summary>
		bool allowToStartFight = true;
		public float CombatStartedAt { get { return combatStartedAt; } }
		/// <summary>
		/// Targets already scared this fight, so TryScareWorker acts once per target; cleared in
		/// OnPush and OnPop.
		/// </summary>
		readonly HashSet<Combat> scaredWorker = new HashSet<Combat>();

		[Conditional("DEBUG")]
		public void DLog(string text, params object[] param)
		{
			if (debugLog)
				Entity.Log(text, param);
		}

		/// <summary>
		/// Zero turns off the minimum-distance check in IsEnemy; subclasses can return a positive
		/// value to ignore enemies that are too close.
		/// </summary>
		public virtual float MinimumRange
		{
			get { return 0f; }
		}
		#endregion State

		#region Fight Transition
		public bool AllowToStartFight
		{
			get { return allowToStartFight; }
			// Works as a lock counter on the thoughts: disallowing adds 1 to disableLockCount and
			// allowing subtracts 1. The early return keeps repeated sets of the same value from
			// adding a second lock, so each false is undone by exactly one true.
			set
			{
				Assert(startFightThought != null, "Cannot allow or disallow fight starting, if nobody installed a fight transition");
				if (allowToStartFight == value)
					return;
				DLog("AllowToStartFight = {0}", value);
				allowToStartFight = value;
				var lockChange = value ? -1 : 1;
				startFightThought.disableLockCount += lockChange;
				if (startFightThoughtInvariant != null)
					startFightThoughtInvariant.disableLockCount += lockChange;
			}
		}

		/// <summary>
		/// Used as the Do step of both start-fight thoughts; it hands control to this activity and
		/// continues on abort.
		/// </summary>
		private BrainInstruction StartFight()
		{
			return Wait(this, BrainAbortAction.Continue);
		}

		/// <summary>
		/// Fires at most once: the invariant thought is scheduled for disposal next frame and the
		/// field cleared before the normal check runs, so later calls return false at once.
		/// </summary>
		private bool ShouldStartFightAndDisableInvariant()
		{
			if (startFightThoughtInvariant == null)
				return false;

			AI.Updater.AddNextFrame(startFightThoughtInvariant.Dispose);
			startFightThoughtInvariant = null;
			return ShouldStartFight();
		}

		private bool ShouldStartFight()
		{
			// Cheap state checks go first so no target search runs while already running, ignored,
			// dead, stunned or without enemies.
			if (Running || Combat.Ignored || !Combat.Alive || !Combat.HasEnemies || Combat.Stunned)
				return false;

			// Target is set here as a side effect, so Perform starts with the choice made while
			// deciding to fight.
			Target = TryFindTarget();
			if (Target != null && FindSkillAndData().First != null)
				return true;

			// With no usable target or skill, a fresh hit can still start the activity so the unit
			// can step away from its attacker.
			return ShouldMoveAwayBecauseHit();
		}

		public void InstallFightTransition(Activity intoActivity, bool allowMoveAwayWhenHit = false)
		{
			Assert(this, startFightThought == null, "Fight transition already installed");
			if (startFightThought != null)
				return;

			// Moving away needs a Mover and a movable location, otherwise the option is dropped
			// before it is stored.
			if (allowMoveAwayWhenHit && (Mover == null || Entity.Location.CanNotMove))
				allowMoveAwayWhenHit = false;

			DLog("InstallFightTransition");
			this.allowMoveAwayWhenHit = allowMoveAwayWhenHit;
			startFightThought = intoActivity.Thought.Every(0.2f).When(ShouldStartFight).Do(StartFight);

			if (startFightThoughtInvariant != null)
				startFightThoughtInvariant.Dispose();
			startFightThoughtInvariant = intoActivity.Thought.When(ShouldStartFightAndDisableInvariant).Do(StartFight);

			// Keeps the enemy list fresh every 0.46 seconds; DoUpdateEnemyList runs once now so
			// the first check already sees current enemies.
			AI.Updater.AddPeriodicEvent(UpdateEnemyList, 0.46f, null, true);
			DoUpdateEnemyList();
		}

		/// <summary>
		/// Undoes InstallFightTransition: both thoughts are disposed, the periodic scan is removed
		/// and moving away when hit is switched off.
		/// </summary>
		public void UninstallFightTransition()
		{
			Assert(this, startFightThought != null, "Fight transition already uninstalled");
			if (startFightThought != null)
			{
				startFightThought.Dispose();
				startFightThought = null;
				DLog("UninstallFightTransition");
			}
			if (startFightThoughtInvariant != null)
			{
				startFightThoughtInvariant.Dispose();
				startFightThoughtInvariant = null;
			}
			AI.Updater.RemoveEvent(UpdateEnemyList);
			allowMoveAwayWhenHit = false;
		}

		public bool IsFightTransitionInstalled
		{
			get { return startFightThought.IsValid(); }
		}

		/// <summary>
		/// A door is a target only when auto-attack of doors is on, its Combat (if any) is alive
		/// and its Gimmick (if any) is neither deactivated nor a hologram.
		/// </summary>
		private bool ShouldAttackDoor(Door door)
		{
			if (door == null)
				return false;
			if (!Combat.AutoAttackDoors)
				return false;
			if (door.Entity.Combat != null && !door.Entity.Combat.Alive)
				return false;

			var gimmick = door.Entity.Cmp<Gimmick>();
			if (gimmick != null && (gimmick.Deactivated || gimmick.IsHologram))
				return false;

			return true;
		}

		/// <summary>
		/// Timer callback; once the transition is gone and a timer drives the call, it sets the
		/// interval to zero and skips the scan. A call with a null timedEvent, as from OnPush,
		/// always scans.
		/// </summary>
		private void UpdateEnemyList(float timeLeft, Updater.TimedEvent timedEvent)
		{
			if (startFightThought == null && timedEvent != null)
			{
				timedEvent.Interval = 0f;
				return;
			}
			DoUpdateEnemyList();
		}

		public void DoUpdateEnemyList()
		{
			// No scan happens while the unit stands on an undiscovered indoor tile.
			var myPosition = Entity.Location.Position;
			var region = Region.GetRegion(myPosition);
			if (!region.IsOutside && !region.TileField.GetDiscovered(myPosition.ToTile()))
				return;

			var tracker = Entity.Cmp<AggroCanAttackTracker>();
			if (tracker != null)
			{
				// Copy, because handling an enemy may change the enemy list
				var candidates = new HashSet<Combat>(tracker.AllAffected.Concat(Combat.Enemies));
				foreach (var candidate in candidates)
					HandlePossibleEnemy(candidate);
			}
			else
			{
				// Without a tracker every Combat in the world is checked, which costs more than
				// the tracker's set.
				foreach (var candidate in World.CmpList<Combat>())
					HandlePossibleEnemy(candidate);
			}
		}

		/// <summary>
		/// Candidates that fail IsEnemy are dropped from the fight. Non-threats are only entered
		/// when they are doors worth attacking that are already in close combat with this unit.
		/// </summary>
		private void HandlePossibleEnemy(Combat candidate)
		{
			if (!IsEnemy(candidate))
			{
				Combat.LeaveFightWithCombat(candidate);
				return;
			}

			var enterFight = !candidate.NonThreat;
			if (!enterFight && ShouldAttackDoor(candidate.Entity.Cmp<Door>()) && candidate.InCloseCombatWith(Combat))
				enterFight = true;

			if (enterFight)
				Combat.EnterFightWith(candidate);
		}
		#endregion Fight Transition

		#region Enter/Exit
		[Synch]
		private bool inFight;

		[Synch]
		public virtual Skill AttackSkill
		{
			get { return Attack == null ? null : Attack.DefaultAttackSkill; }
		}

		/// <summary>
		/// Each Increment and Offer here has a matching Decrement or Remove in OnPop; an imbalance
		/// would leave battle speed or a drawn weapon applied after the fight.
		/// </summary>
		public override void OnPush()
		{
			base.OnPush();
			if (Mover != null)
				Mover.UseBattleSpeedFactor.Increment();
			// Ends this activity every 0.2 seconds once OutOfCombat reports no attackable target
			// is left.
			Thought.Every(0.2f).When(OutOfCombat).Stop();
			FightStart.Raise();
			FightStartGlobal.Raise(Entity);
			scaredWorker.Clear();
			Combat.WeaponDrawn.Increment();
			combatStartedAt = AI.Time;
			if (!string.IsNullOrEmpty(Role))
			{
				var raidMember = Entity.Cmp<RaidMember>();
				if (raidMember != null)
				{
					var whiteboard = raidMember.WhiteboardRaid;
					whiteboard.Offer(Role);
				}
				Entity.WhiteboardOwner.Offer(Role);
			}
			if (Entity.Has<CommonBrainData>())
				Thought.Every(1.0f).Do(DecreaseBoredomWhileFighting).Quiet();

			Set(ref inFight, true);
			// Forces an immediate enemy scan; the null timer makes UpdateEnemyList skip its
			// uninstalled check.
			UpdateEnemyList(0, null);
		}

		/// <summary>
		/// Target is searched again on every step, so a better target found between steps is used
		/// at once.
		/// </summary>
		public virtual BrainInstruction Perform()
		{
			Target = TryFindTarget();

			Assert(Target == null || Target.IsValid(),
				"TryFindTarget delivered an invalid non-null target. We are proceeding as best as we can, but you better hope some parent brain will handle this..");

			// Moving away only happens with no target, so it is tried before the null-target stop.
			var instruction = TryMoveAwayWhenHit();
			if (instruction != null)
				return instruction;

			if (Target == null)
			{
				Log("No target");
				return Stop();
			}

			instruction = TryScareWorker();
			if (instruction != null)
				return instruction;

			instruction = TrySkill();
			if (instruction != null)
				return instruction;

			// No action this step; waiting 0.1 seconds retries soon without busy looping.
			return Wait(0.1f);
		}

		public override void OnPop()
		{
			base.OnPop();
			FightEnded.Raise();
			if (Mover != null)
				Mover.UseBattleSpeedFactor.Decrement();
			Target = null;
			scaredWorker.Clear();
			Combat.WeaponDrawn.Decrement();
			if (!string.IsNullOrEmpty(Role))
			{
				var raidMember = Entity.Cmp<RaidMember>();
				if (raidMember != null)
				{
					var whiteboard = raidMember.WhiteboardRaid;
					whiteboard.Remove(Role);
				}
				var ownerWhiteboard = Entity.WhiteboardOwner;
				ownerWhiteboard.Remove(Role);
			}
			Set(ref inFight, false);
			// Zero marks that no fight is in progress for CombatStartedAt readers.
			combatStartedAt = 0;
		}

		/// <summary>
		/// Example: with a constant of 6 per minute each one-second tick decreases boredom by 0.1.
		/// Returning null gives the brain no instruction to follow.
		/// </summary>
		private BrainInstruction DecreaseBoredomWhileFighting()
		{
			Entity.Cmp<CommonBrainData>().DecreaseBoredom(Constants.Instance.DecreaseBoredomFightPerMinute / 60f, 0f);
			return null;
		}
		#endregion Event

		#region Initialization

		/// <summary>
		/// Caches components for later steps; Attack, SkillMaster and Rts may be null and the code
		/// checks Attack and SkillMaster before use.
		/// </summary>
		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			Controller = Entity.Cmp<ServerAnimation>();
			Attack = Entity.Attack;
			SkillMaster = Entity.Cmp<SkillMaster>();
			Rts = Entity.Cmp<RtsControlledActivity>();
			Combat = base.Combat;
			// The owner-change handler is registered only when isNewCreated is true.
			if (isNewCreated)
				Combat.OwnerChangedByBuff.Register0(DoUpdateEnemyList);
		}
		#endregion Initialization

		#region Routines
		/// <summary>
		/// Returns false while the current target is still an enemy that can be attacked; otherwise
		/// it picks a new target, stores it in Target, and ends the fight when that one cannot be
		/// attacked either.
		/// </summary>
		private bool OutOfCombat()
		{
			if (Combat.Ignored)
			{
				DLog("OutOfCombat because Combat.Ignored");
				return true;
			}

			if (!Combat.Enemies.Contains(Target))
			{
				DLog("OutOfCombat: Target got invalid");
				Target = null;
			}
			else if (Combat.CanAttack(Target))
			{
				// Battle finished
				return false;
			}

			Target = TryFindTarget();

			DLog("Got new target which CanAttack: {0}", Combat.CanAttack(Target));
			return !Combat.CanAttack(Target);
		}

		/// <summary>
		/// Only entities with HiringInfo and spawn index 0 are handled; the unit enters the fight
		/// with them and pauses 1.5 seconds.
		/// </summary>
		protected virtual BrainInstruction TryScareWorker()
		{
			var hiringInfo = Target.Entity.Cmp<HiringInfo>();
			if (hiringInfo == null || hiringInfo.MonsterSpawnIndex != 0)
				return null;

			// We only scare him if he still has entities left
			if (!scaredWorker.Add(Target))
			{
				DLog("Already scared worker Target {0}", Target);
				return null;
			}

			Combat.EnterFightWith(Target);
			DLog("EnterFightWith {0} to scaring worker", Target);
			return Wait(1.5f);
		}

		protected virtual BrainInstruction TryMoveAwayWhenHit()
		{
			if (!ShouldMoveAwayBecauseHit())
				return null;

			// Looks for a free spot 2 to 3 units away within a 45-degree arc, facing from the last
			// attacker towards this unit, so it steps straight away from the hit.
			var slice = new ArcSlice
			{
				MinDistance = 2f,
				MaxDistance = 3f,
				Arc = 45f,
			};
			var myPosition = Entity.Location.Position;
			var freeSpot = ServerUtils.GetFreeSpot(slice, Entity.Owner, new PosHead(myPosition, (myPosition - Combat.LastAttacker.Entity.Location.Position).ToHeading()));
			Log("Move Away to {1} from recent attacker {0}", Combat.LastAttacker, freeSpot);
			// Blocks another move-away for half a second so repeated hits do not cause a new move
			// every step.
			dontMoveAwayUntil = AI.Time + 0.5f;
			return MoveIfPossible(freeSpot, 0);
		}

		/// <summary>
		/// The hit must be recent: damaged at 10.0 passes at time 10.15 because 10.2 is not below
		/// it, and fails at 10.25.
		/// </summary>
		bool ShouldMoveAwayBecauseHit()
		{
			if (Target != null)
				return false;

			if (!allowMoveAwayWhenHit)
				return false;

			if (Combat.LastTimeDamaged + 0.2f < AI.Time)
				return false;

			if (Mover.Immobilized)
				return false;

			if (AI.Time <= dontMoveAwayUntil)
				return false;

			if (!Combat.LastAttacker.IsValid())
				return false;

			return true;
		}

		/// <summary>
		/// Raises OnNewCommand only when the newly found target differs from Target, so listeners
		/// can drop work aimed at the old one.
		/// </summary>
		public bool HaveBetterTarget()
		{
			var found = TryFindTarget();
			if (found == Target)
				return false;
			DLog("Found better target. Current: {0} New: {1}", Target, found);
			Target = found;
			OnNewCommand.Raise();
			return true;
		}

		bool InCloseCombatWithTarget()
		{
			return Combat.InCloseCombatWith(Target);
		}

		/// <summary>
		/// Checks run cheapest first: region, fog of war, distance, then line of sight. A door's
		/// point is moved 1.5 units towards the viewer, and distance zero counts as in sight before
		/// range is checked.
		/// </summary>
		public static bool TargetInSightAndRange(Entity myself, Entity target, float range)
		{
			var myPosition = myself.Location.Position;
			var targetPosition = target.Location.Position;

			if (target.Has<Door>())
				targetPosition = targetPosition + (myPosition - targetPosition).WithLength(1.5f);

			var region = Region.GetRegion(myPosition);
			if (region != Region.GetRegion(targetPosition))
				return false;

			var hiddenInFoW = target.Cmp<IsSeenBy>();
			if (hiddenInFoW != null && myself.Owner != target.Owner && !hiddenInFoW.IsSeenByAlliance(myself.Owner))
				return false;

			var distance = myPosition.Distance(targetPosition);
			if (distance == 0)
				return true;
			if (distance > range)
				return false;

			return ServerUtils.HasLineOfSight(myself, targetPosition);
		}

		/// <summary>
		/// An effective range of zero means no range limit, so any valid target counts as in sight.
		/// </summary>
		bool TargetInSightAndRange()
		{
			if (!Target.IsValid())
				return false;
			var range = Attack.EffectiveRange;
			if (range == 0)
				return true;
			return TargetInSightAndRange(Entity, Target.Entity, range);
		}

		/// <summary>
		/// Background and passive skills run directly and the brain waits 0.2 seconds; other skills
		/// are handed to the brain by waiting on the skill with its data.
		/// </summary>
		public virtual BrainInstruction TrySkill()
		{
			var res = FindSkillAndData();
			var skill = res.First;
			if (skill == null)
				return null;

			var bestData = res.Second;
			if (skill.RunningMode == Skill.SkillRunningMode.Background || skill.RunningMode == Skill.SkillRunningMode.Passive)
			{
				Log("Execute background skill: {0} with {1}", skill, bestData);
				skill.ExecuteWithData(bestData);
				return Wait(0.2f);
			}
			return Wait(skill, bestData);
		}

		/// <summary>
		/// Simulate the AI logic of this activity and return which skill the activity would like to start
		/// </summary>
		/// <returns>Pair of skill and skill data. If no skill should be executed the tuple is (null, null)</returns>
		public Pair<Skill, Skill.SkillData> FindSkillAndData(bool includeRunning = false)
		{
			if (SkillMaster == null)
				return default(Pair<Skill, Skill.SkillData>);

			// Skills are checked in SkillMaster.Skills order and the first one passing every check
			// is returned, so that order sets priority.
			foreach (var skill in SkillMaster.Skills)
			{
				if (skill.Master == null)
				{
					DLog("TrySkill: Ignore {0} because its not initialized", skill);
					continue;
				}
				if (!ShouldUseSkill(skill, includeRunning))
					continue;
				if (skill.Running && (skill.RunningMode == Skill.SkillRunningMode.Background || skill.RunningMode == Skill.SkillRunningMode.Passive))
				{
					DLog("TrySkill: Ignore {0} because its passive/background already running.");
					continue;
				}

				Skill.SkillData bestData = null;
				if (skill.Entity.Has<SkillTargetSelf>())
				{
					// Self skills are a special case and directly target them self
					bestData = Skill.SkillData.FromTarget(skill.Master);
				}
				else
				{
					var target = skill.Entity.Cmp<ISkillAiTargetSelection>();
					if (target == null)
					{
						DLog("TrySkill: Ignore {0} because could not find TargetSelection", skill);
						continue;
					}
					bestData = target.FindBestData(Target);
				}
				if (bestData == null)
				{
					DLog("TrySkill: Ignore {0} because could not find target", skill);
					continue;
				}

				// Any one cast filter that rejects the data drops the skill.
				foreach (SkillAiCastFilterBase filter in skill.Entity.CmpList<SkillAiCastFilterBase>())
				{
					if (!filter.ShouldCast(bestData))
					{
						bestData = null;
						DLog("TrySkill: Filter {0} as requested by {1}", skill, filter);
						break;
					}
				}
				if (bestData == null)
					continue;

				LocaContext context = skill.CouldPerform(bestData);
				if (context.Valid)
				{
					DLog("TrySkill: !CouldPerform {0} because {1}", skill, context);
					continue;
				}
				return Pair.Create(skill, bestData);
			}
			return default(Pair<Skill, Skill.SkillData>);
		}

		/// <summary>
		/// includeRunning set to true turns away skills that are already running. Standard attacks
		/// skip the RTS and PreventActiveSkills checks, so the basic attack stays usable under
		/// both.
		/// </summary>
		protected virtual bool ShouldUseSkill(Skill s, bool includeRunning)
		{
			if (s.Entity.Has<SkillPermanentActive>())
			{
				DLog("ShouldUseSkill: Ignore {0} because SkillPermanentActive", s);
				return false;
			}

			if (includeRunning && s.Running)
			{
				DLog("ShouldUseSkill: Ignore {0} because already Running", s);
				return false;
			}

			if (!s.IsStandardAttack && Rts != null && Rts.Running && !s.IsAutoCast)
			{
				DLog("ShouldUseSkill: Ignore {0} because RTS is running and no autocast", s);
				return false;
			}

			if (!s.IsStandardAttack && SkillMaster.PreventActiveSkills)
			{
				DLog("ShouldUseSkill: PreventActiveSkills prevents {0} from running", s);
				return false;
			}

			return true;
		}

		public Combat TryFindTarget()
		{
			// Lookup order: undiscovered tile, locked current target, attackable door on the
			// unit's own tile, first taunter, then DoTryFindTarget.
			var tile = Entity.Location.Tile;

			var region = Region.GetRegion(tile);
			if (!region.IsOutside && !region.TileField.GetDiscovered(tile))
				// Not found and no one will ever (it is impossible to switch targets after this) add an enemy
				return null;

			if (PreventTargetSwitch && Target.IsValid() && IsEnemy(Target))
				return Target;

			// First decide: Should we attack the door?
			var door = DoorManager.Instance.GetDoor(tile);

			if (ShouldAttackDoor(door) && door.Entity.Combat != null && Combat.AreEnemies(Entity, door.Entity))
			{
				DLog("TryFindTarget: Found attackable door {0}", door);
			}
			else
			{
				door = null;

				// --------------------------------
				// Before really looking for enemies
				// --------------------------------
				var taunter = TauntedBy.FirstOrDefault();
				// Only the first taunter counts; an invalid first entry ignores the rest of the
				// list.
				if (taunter.IsValid())
				{
					DLog("TryFindTarget: Taunted by {0}", taunter);
					return taunter;
				}
			}

			// door is non-null here only when it passed the door check, and DoTryFindTarget uses
			// it only if no enemy is in range.
			return DoTryFindTarget(door);
		}

		public virtual Combat DoTryFindTarget(Door door)
		{
			var closeInRange = new List<Combat>();
			var farAway = new List<Combat>();

			var myPosition = Entity.Location.Position;

			var hasAttack = Attack != null;

			// Invalid enemies are collected and dropped after the loop, so Combat.Enemies is not
			// changed while being enumerated.
			List<Combat> leave = null;
			foreach (var combat in Combat.Enemies)
			{
				if (!IsEnemy(combat))
				{
					if (leave == null)
						leave = new List<Combat>();
					leave.Add(combat);
				}
				else if (hasAttack && IsInRange(combat))
					closeInRange.Add(combat);
				else
					farAway.Add(combat);
			}

			if (leave != null)
				foreach (var combat in leave)
					Combat.LeaveFightWithCombat(combat);

			// A single in-range enemy is taken without scoring.
			if (closeInRange.Count == 1)
				return closeInRange[0];

			// There are multiple targets! Decide by score
			if (closeInRange.Count > 1)
			{
				DLog("Calculating score for {0} targets with '{1}' as current target", closeInRange.Count, Target);
				var maxScore = float.MinValue;
				Combat target = null;
				for (var i = 0; i < closeInRange.Count; i++)
				{
					// Calculate score
					var score = GetAttackScore(myPosition, closeInRange[i]);
					if (float.IsNaN(score))
					{
						DLog("Avoid {0} because NaN score", closeInRange[i]);
						continue;
					}
					DLog("Score for {0} is {1}", closeInRange[i], score);

					// Equal scores keep the current Target, so the unit does not flip between
					// equal enemies. If every score is NaN the result is null.
					if (score > maxScore || (score == maxScore && closeInRange[i] == Target))
					{
						target = closeInRange[i];
						maxScore = score;
					}
				}
				return target;
			}
			if (door != null)
			{
				return door.Entity.Combat;
			}
			// With nothing in range and no door, the nearest far-away enemy is chosen.
			return FindNearest(farAway);
		}

		/// <summary>
		/// Enemies in close combat start at 0; others start at the negative squared distance,
		/// doubled without line of sight. Example: an enemy 3 units away scores -9, or -18 out of
		/// sight, so close combat wins over distance.
		/// </summary>
		protected virtual float GetAttackScore(Pos myPos, Combat enemy)
		{
			var score = 0f;

			if (!Combat.InCloseCombatWith(enemy))
			{
				var ePos = enemy.Entity.Location.Position;
				score = -ePos.DistanceSq(myPos);
				// Prefer visible guys inside line of sight
				if (!ServerUtils.HasLineOfSight(Entity, ePos))
					score *= 2;
			}

			ModifyAttackScore(enemy, ref score);

			return score;
		}

		/// <summary>
		/// The offsets outweigh distance: a preferred target 100 units away scores -10000 +
		/// 100000000 and beats an unpreferred enemy in close combat. A LowPriorityFightTarget
		/// penalty replaces the NonThreat penalty rather than adding to it.
		/// </summary>
		protected void ModifyAttackScore(Combat enemy, ref float score)
		{
			if (enemy.IsPreferredTarget)
				score += 100000000;

			var lowPriority = enemy.Entity.Cmp<LowPriorityFightTarget>();
			if (lowPriority != null)
				score -= lowPriority.ScorePenalty;
			else if (enemy.NonThreat)
				score -= 100000;

			// Charmed-penalty
			if (enemy.CharmedOwner != Entity.Owner)
				score -= 150000;
		}

		/// <summary>
		/// Close combat always counts. Otherwise only ranged attackers qualify, against targets
		/// that allow ranged hits and lie within EffectiveRange.
		/// </summary>
		public virtual bool IsInRange(Combat target)
		{
			if (Combat.InCloseCombatWith(target))
				return true;

			if (!Attack.IsRanged)
				return false;

			if (target.Entity.Has<CannotBeAttackedByRangedCombat>())
				return false;

			var targetPos = target.Entity.Location.Position;

			if (targetPos.Distance(Entity.Location.Position) > Attack.EffectiveRange)
				return false;
			return true;
		}

		/// <summary>
		/// Checks if we can make the target our enemy
		/// </summary>
		/// <param name="enemy">Target to test for enemy-state</param>
		public virtual bool IsEnemy(Combat enemy)
		{
			if (!enemy.IsValid())
				return false;
			var combat = Combat;

			if (combat.CharmedOwner == enemy.Entity.Owner)
				return false;

			// --------------------------------
			// Get local information
			// --------------------------------
			var myPosition = Entity.Location.Position;
			var enemyPosition = enemy.Entity.Location.Position;

			var dist = enemyPosition.Distance(myPosition);

			// Minimum range check
			var minimumRange = MinimumRange;
			if (minimumRange > 0)
			{
				if (dist < MinimumRange)
					return false;
			}

			// Not in the same region - no fight
			var myRegion = Region.GetRegion(myPosition);
			var enemyRegion = Region.GetRegion(enemyPosition);
			if (myRegion != enemyRegion)
				return false;

			// Enemy stands on an undiscovered tile - no fight
			if (!enemyRegion.IsOutside && !enemyRegion.TileField.GetDiscovered(enemyPosition.ToTile()))
				return false;

			// A locked current target skips the extended-aggro and reachability checks, so it is
			// not lost by walking out of range.
			if (!PreventTargetSwitch || enemy != Target)
			{
				// If extended aggro and far away then ignore him while owner is outside
				if (combat.ExtendedAggroRange > 0 && dist > combat.ExtendedAggroRange && myRegion.TileField == null)
					return false;

				// If we are in a dungeon ignore the enemy if he is unreachable
				if (myRegion.TileField != null)
				{
					var distanceTracker = enemy.Entity.Cmp<PathDistanceTracker>();
					if (distanceTracker != null && !distanceTracker.IsInRange(myPosition.ToTile()))
						return false;
				}
			}

			var hiringInfo = enemy.Entity.Cmp<HiringInfo>();
			// Workers with spawn index 0 count only within half the aggro radius: with AggroRadius
			// 10, a worker 6 units away is rejected.
			if ((hiringInfo != null && dist > combat.AggroRadius / 2
				&& hiringInfo.MonsterSpawnIndex == 0))
			{
				return false;
			}

			var pickup = Entity.Pickup;
			// While carried, the check goes through the static CanAttack on the entities with
			// false as the third argument instead of the instance check.
			if (pickup != null && pickup.Carried)
			{
				if (!Combat.CanAttack(Entity, enemy.Entity, false))
					return false;
			}
			else
			{
				if (!combat.CanAttack(enemy))
					return false;
			}

			// Both sides can veto: first the enemy through OnShouldEnemyAcceptMe, then this unit
			// through OnIAcceptTheEnemy, each with a fresh Veto.
			var veto = new EventManager.Veto();
			enemy.OnShouldEnemyAcceptMe.Raise(combat, veto);
			if (veto.vetoed)
				return false;

			veto = new EventManager.Veto();
			combat.OnIAcceptTheEnemy.Raise(enemy, veto);
			if (veto.vetoed)
				return false;

			// Fog of war is checked only outside or in the owner's home region; elsewhere the
			// line-of-sight check below is used instead.
			var outsideOrHome = enemyRegion.IsOutside || enemyRegion == Region.GetHomeRegion(Entity.Owner);

			// Hidden FoW check
			if (outsideOrHome)
			{
				var hidden = enemy.Entity.Cmp<IsSeenBy>();
				if (hidden != null && enemy.Entity.Owner != Entity.Owner && !hidden.IsSeenByAlliance(Entity.Owner))
					return false;
			}

			// --------------------------------
			// Next part requires consultation of other objects and is in summary expensive
			// so we place it at the bottom
			// --------------------------------
			if (combat.Enemies.Contains(enemy)) 
				return true;

			if (hiringInfo != null && enemy.HasEnemies && hiringInfo.MonsterSpawnIndex == 0 && !enemy.InCloseCombatWith(combat))
				return false;

			if (dist > combat.AggroRadius)
				return false;

			if (!outsideOrHome && !enemy.InCloseCombatWith(combat) &&
				!enemyRegion.CostFieldEnemy.HasLineOfSight(myPosition, enemyPosition))
				return false;
			// A striking unit accepts no new enemies but keeps those already in its list.
			var cmp = Entity.Cmp<CommonBrainData>();
			if (cmp != null && cmp.IsStriking)
				return false;
			return true;
		}

		/// <summary>
		/// Builds a new description object on each read.
		/// </summary>
		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo
				{
					ActivityDescription = Loca.activity_fight,
					ActivityType = ActivityTypeEn.Fight
				};
			}
		}
		#endregion Actions
		#endregion Part II
	}
}
