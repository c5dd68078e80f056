namespace Seltalia.Server {
	using System;
	using System.Collections.Generic;
	using Seltalia.Shared;
	using System.Linq;

	[AutoAddComponent(typeof(Seltalia.Server.REffectStageReceiver))]
	public class Skill : ActivityData<Skill.SkillData>, Seltalia.Shared.IActivityPerform
	{
		/////////////////////////////
		// Public members (public visible also for script clients)
		/////////////////////////////
		
		// The master is the actual creature that wants to do something with its skill.
		// Casually, this is the skill owner entity, exept if its a special type of skill, for example
		// one that is executed by a puppet and must be controlled by a brain. In this case, the puppetMaster
		// is the actual caster.
		[Persist, Synch, Constant, Hidden]
		[AllowNull]
		public Entity Master;
		
		[Persist, Hidden] SkillStage stage;
		/// <summary>
		/// Everytime the skill is executed, the executionId is increased and be used when
		/// sending stage changes to the client. This way, the client can track stages
		/// that go beyond SkillEvent.Ended (e.g. OnHit)
		/// </summary>
		[Persist, Hidden, Description("Everytime the skill is executed, the executionId is increased and be used when sending stage changes to the client. This way, the client can track stages that go beyond SkillEvent.Ended (e.g. OnHit)")]
		int executionId;

		[Description("Execution Mode of the skill.\nBackground: Unit can do other things while skill runs.\nCommand: Actions will cancel the skill immediately.\nAuto: Toggle or Permanent skills are Background.")]
		[Persist, Constant]
		public SkillRunningMode RunningMode;
		public enum SkillRunningMode
		{
			Auto,
			Command,
			Background,
			Passive,
			NonInterruptable,
		}

		// This refers to the SkillStage
		public SkillStage Stage {
			get {
				return stage;
			}
			
			set {
				if (stage == value)
					return;
				
				stage = value;
				
				switch (stage) {
				case SkillStage.Casting:
					TriggerEvent (SkillEvent.Casting);
					break;
				case SkillStage.Effect:
					TriggerEvent (SkillEvent.Effect);
					StartOnHitTimer ();
					break;
				case SkillStage.Unstarted:
					TriggerEvent (SkillEvent.Ended);
					break;
				default:
					// ignore because stage receivers do not care
					break;
				}
			}
		}
		
		void TriggerEvent (SkillEvent ev)
		{
			REffectStageReceiver.TriggerEvent (this, ev);
			OnGlobalSkillEvent.Raise (this, ev, Data);
		}

		[Persist, Constant, Synch, Description ("If true, the skill is not displayed in normal skill bar but activated as Attack command. Also, it can be used even if the unit is under 'PreventActiveSkills' debuff.")]
		public bool IsStandardAttack = false;
		
		[Persist, Hidden, Synch]
		bool isAutoCast = true;
		[Description("If true, the skill can be cast during RTS mode when appropiate."), Synch, Persist, Constant]
		public bool AllowAutoCast;
		
		[Persist, Synch]
		SkillMultiSelectionCastModeEn multiSelectionCastMode = SkillMultiSelectionCastModeEn.One;

		[Persist, HiddenIf("MultiSelectionCastMode", "All")]
		MultiSelectionPreferenceEn multiSelectionPreference;
		
		[Persist, Hidden]
		public List<Entity> possibleAffected = new List<Entity>();
		
		[Persist, Hidden]
		public List<Entity> affectedEntities = new List<Entity>();
		
		/// <summary>
		/// If not 0, this is the time after OnEffect when OnHit is raised, scaled by the distance to the target at the time of OnEffect
		/// </summary>
		[Persist, Synch, Description("If not 0, this is the time after OnEffect when OnHit is raised, scaled by the distance to the target at the time of OnEffect")]
		float projectileSpeed;

		public float ProjectileSpeed {
			get {
				return projectileSpeed;
			}
		}
		
		[Synch]
		bool isRunning {
			get {
				return Running;
			}
		}
		
		void StartOnHitTimer ()
		{
			// No OnHit is raised without data, when the position is Pos.Zero (no target or place),
			// or when the master is in a different region than the target position.
			if (Data != null && Data.Position != Pos.Zero && Master != null && Master.Region == Region.GetRegion (Data.Position)) {
				float distance = Data.Position.Distance (Master.Location.Position);
				if (distance == 0 || projectileSpeed == 0) {
					DoOnHitTime ();
				} else {
					// The cookie captures this execution's Data and executionId for OnHitTime. The
					// delay is shortened by one frame and clamped at 0; e.g. distance 10,
					// projectileSpeed 5, DeltaTime 0.1 gives a 1.9 s delay.
					AI.Updater.AddTimedEvent (OnHitTime, Math.Max (0, distance / projectileSpeed - AI.DeltaTime)).Cookie = Pair.Create (Data, executionId);
				}
			}
		}
		
		/// <summary>
		/// Runs the OnHit for the execution that scheduled it, not the current one: the skill may
		/// have been pushed again (new Data, higher executionId) before a slow projectile lands.
		/// Data and executionId are swapped in from the cookie and put back afterwards, so the
		/// running execution keeps its own state.
		/// </summary>
		void OnHitTime (float timeLeft, Updater.TimedEvent timedEvent)
		{
			SkillData dataBefore = this.Data;
			int executionIdBefore = this.executionId;
			var cookie = (Pair<SkillData, int>)timedEvent.Cookie;
			Data = cookie.First;
			executionId = cookie.Second;
			DoOnHitTime ();
			Data = dataBefore;
			executionId = executionIdBefore;
		}
		
		void DoOnHitTime ()
		{
			
			foreach (var cmp in skillComponents)
				cmp.OnHit ();
			
			// Dead entities are removed from all lists. Here we just set the skillData
			// to null if the target is dead -a data that is sent to clients and used in animations.
			if (Data.Target != null && !Data.Target.IsValid ()) {
				Data.Target = null;
			}
			
			REffectStageReceiver.TriggerOnHit (this, Data, executionId);
			OnGlobalSkillEvent.Raise (this, SkillEvent.Hit, Data);
		}


		public bool IsAutoCast {
			get {
				// The stored preference counts only while AllowAutoCast is set; the setter stores
				// it regardless.
				return AllowAutoCast && isAutoCast;
			}
			
			set {
				Set(ref isAutoCast, value);
			}
		}

		/// <summary>
		/// if we are within affected range, but now the target is not affected anymore
		/// remove it from the lists.
		/// </summary>
		protected void CheckPossibleAffected (Entity e)
		{
			if (!e.IsValid()) {
				possibleAffected.Remove (e);
				return;
			}
			
			Assert (possibleAffected.Contains (e), "Entity {0} is not possibleAffected by {1} of {2}", e, this, Master);
			if (IsAffected (e)) {
				possibleAffected.Remove (e);
				CallOnAffected (e);
			}
		}
		 
		/// <summary>
		/// if we were outside affected range, but now the target is affected,
		/// add it to the lists.
		/// </summary>
		protected void CheckCurrentAffected (Entity e)
		{
			if (!e.IsValid()) {
				affectedEntities.Remove(e);
				return;
			}
			
			Assert (affectedEntities.Contains (e), "Entity {0} is not affected by {1} of {2}", e, this, Master);
			Assert (!possibleAffected.Contains (e), "Entity {0} is possibleAffected by {1} of {2}", e, this, Master);
			if (!IsAffected (e)) {
				possibleAffected.Add (e);
				CallOnUnaffected(e);
			}
		}

		public void CheckAffectedUnits ()
		{
			// Both loops run backwards because the checks remove the current entity from the list
			// being walked. possibleAffected goes first, so an entity that becomes affected there
			// is appended to affectedEntities and rechecked in the second loop. An entity moved
			// back to possibleAffected by the second loop waits for the next call.
			for (int i = possibleAffected.Count - 1; i >= 0; i--) {
				CheckPossibleAffected (possibleAffected[i]);
			}

			for (int i = affectedEntities.Count - 1; i >= 0; i--) {
				CheckCurrentAffected (affectedEntities[i]);
			}
		}
		

		// --------------------------
		// Some events some components might care
		
		/// <summary>
		/// Globally registered to all skills. Called when the Skill executed
		/// an event event (eg. initiation of the casting animation, or hitting a target)
		/// </summary>
		public static EventRegistrar<OnGlobalSkillEventFn, Skill, SkillEvent, Skill.SkillData> OnGlobalSkillEvent {
			get {
				// Each access returns a fresh registrar bound to the same event name.
				return new EventRegistrar<OnGlobalSkillEventFn, Skill, SkillEvent, Skill.SkillData> (null, "OnGlobalSkillEvent");
			}
		}
		public delegate void OnGlobalSkillEventFn (Skill skill, SkillEvent ev, Skill.SkillData data);
		
		[Persist, Hidden]
		bool duringCallOnAffected;
		[Hidden, Persist]
		List<Entity> recentlyUnaffectedEntities;

		private void CallOnAffected (Entity entity)
		{
			if(!entity.IsValid())
				return;

			// While components react to a newly affected entity, unaffect calls (e.g. from
			// OnBeforeDestroyed) are only queued in recentlyUnaffectedEntities. The queue is
			// drained after the component loop, and the flag is reset in finally even if a
			// component throws.
			duringCallOnAffected = true;
			try {
				Assert (!affectedEntities.Contains (entity), "Entity {0} is already affected by this skill {1} of {2}.", entity, this, Master);
				affectedEntities.Add (entity);
				
				// wait for possible removal of the entity
				entity.OnBeforeDestroyed.Register(CallOnUnaffected);
					
				foreach (var cmp in skillComponents)
					cmp.OnEntityAffected (entity);
			
				// the effects of the skill could remove/kill entities,
				// but we can only remove the entities from the list when we are
				// no longer iterating over the affectedEntities
				if(recentlyUnaffectedEntities != null) {
					foreach(var e in recentlyUnaffectedEntities) {
						foreach (var cmp in skillComponents)
							cmp.OnEntityUnaffected (e);
						affectedEntities.Remove(e);
						e.OnBeforeDestroyed.Unregister(CallOnUnaffected);
					}
					
					recentlyUnaffectedEntities = null;
				}
			} finally {
				duringCallOnAffected = false;
			}
		}
		
		private void CallOnUnaffected (Entity entity)
		{
			// An invalid entity is only dropped from the list; components get no
			// OnEntityUnaffected and the OnBeforeDestroyed handler is not unregistered.
			if(!entity.IsValid()) {
				affectedEntities.Remove(entity);
				return;
			}
			
			Assert (affectedEntities.Contains (entity), "Never been affected by {1} of {2}: {0}", entity, this, Master);
			
			// Deferred here; CallOnAffected runs OnEntityUnaffected, the list removal and the
			// unregister for these entities once its own component loop is done.
			if(duringCallOnAffected) {
				if(recentlyUnaffectedEntities == null)
					recentlyUnaffectedEntities = new List<Entity>();
				recentlyUnaffectedEntities.Add(entity);
			} else {
				foreach (var cmp in skillComponents)
					cmp.OnEntityUnaffected (entity);
				affectedEntities.Remove (entity);
				entity.OnBeforeDestroyed.Unregister(CallOnUnaffected);
			}
		}

		public bool IsAffected (Entity entity)
		{
			foreach (var cmp in skillComponents) {
				if (cmp is SkillEntityFilter && !((SkillEntityFilter)cmp).IsAffected (entity)) {
					return false;
				}
			}
			return true;
		}
		
		public void OnTargetEnter (Entity entity)
		{
			Assert (!possibleAffected.Contains (entity), "Already entered by {1} of {2}: {0}", entity, this, Master);
			Assert (!affectedEntities.Contains (entity), "Already affected by {1} of {2}: {0}", entity, this, Master);
			foreach (var cmp in skillComponents) {
				if (cmp is SkillEntityFilter)
					((SkillEntityFilter)cmp).RegisterEntityChanges (entity);
			}
			
			if (IsAffected (entity)) {
				CallOnAffected (entity);
			} else {
				possibleAffected.Add (entity);
			}
		}
		
		public void OnTargetLeft (Entity entity)
		{
			if (entity.IsValid ()) {
				foreach (var cmp in skillComponents) {
					if (cmp is SkillEntityFilter)
						((SkillEntityFilter)cmp).UnregisterEntityChanges (entity);
				}
			}
			
			// An entity in neither list breaks the rule that every entered entity is in exactly
			// one of them. Not in possibleAffected means it is treated as affected.
			if (!possibleAffected.Remove (entity)) {
				CallOnUnaffected (entity);
			}
		}


		[NonSerialized]
		SkillComponent[] skillComponents;

		[NonSerialized]
		SkillEvaluateCouldPerform performEvaluator;

		public override void OnEndCreate (bool isNewCreated)
		{
			base.OnEndCreate (isNewCreated);

			// A skill without a separate master is cast by its own entity.
			if (Master == null) {
				Master = Entity;
			}
			
			// set a default filter so we dont have to add it manually
			if (!Entity.Has<ISkillEntityFilterAliveOrDeadProvider> ()) {
				Entity.Add<SkillEntityFilterAlive> ();
			}

			skillComponents = Entity.CmpList<SkillComponent>().ToArray ();
			// Components are sorted by creation order so every per-component callback and the
			// first-match lookups (range provider, CouldPerform) run in a fixed order.
			Array.Sort (skillComponents, new ComponentComparer (ComponentComparer.CompareMode.CREATION));
			foreach (var component in skillComponents) {
				component.Skill = this;
			}
			foreach (var component in Entity.CmpList<SkillAiTargetSelectionBase>()) {
				component.Skill = this;
			}
			foreach (var component in Entity.CmpList<SkillAiCastFilterBase>()) {
				component.Skill = this;
			}

			performEvaluator = Entity.Cmp<SkillEvaluateCouldPerform> ();

			// Auto is resolved once at creation. Permanent or auto-start skills become Passive,
			// toggles become Background, everything else becomes Command.
			if (RunningMode == SkillRunningMode.Auto) {
				if (Entity.Has<SkillPermanentActive>() || Entity.Has<SkillAutoStartAndDestroyAfterFinish>()) {
					RunningMode = SkillRunningMode.Passive;
				}else if (Entity.Has<SkillToggleable> ()) {
					RunningMode = SkillRunningMode.Background;
				} else {
					RunningMode = SkillRunningMode.Command;
				}
			}
			
			if (isNewCreated) {
				// Skills that do not run on the master's brain (see Brain) need a brain of their
				// own on the skill entity. Until an order arrives it idles in DoNothingBrain.
				if(RunningMode != SkillRunningMode.Command && RunningMode != SkillRunningMode.NonInterruptable) {
					Entity.CmpOrAdd<DoNothingBrain> ();
					Entity.CmpOrAdd<Brain>().StartActivity = typeof(DoNothingBrain);
				}
				
				foreach (var cmp in skillComponents)
					cmp.OnMasterInitialized ();
				
				Entity.OnOwnerChanged.Register0 (OnOwnerChanged);
			} else {
				// The persisted stage field was restored without going through the Stage setter,
				// so no events fired. They are replayed here so stage receivers match a skill that
				// was saved mid-cast.
				if(Stage != SkillStage.Unstarted) {
					REffectStageReceiver.Init(this, Data, executionId, true);
					REffectStageReceiver.TriggerEvent(this, SkillEvent.Casting);
					if(Stage == SkillStage.Effect)
						REffectStageReceiver.TriggerEvent(this, SkillEvent.Effect);
				}
				
				foreach (var cmp in skillComponents)
					cmp.OnSaveGameLoaded ();
			}
		}

		[Persist, Hidden]
		Thought resetSkillTrigger;
		void OnOwnerChanged ()
		{
			if (resetSkillTrigger.IsValid()) {
				resetSkillTrigger.TriggerIfNotTriggered ();
			}
		}
		
		public override IBrain Brain {
			get {
				// Command and NonInterruptable skills run as orders of the master. Background and
				// Passive skills run on the skill entity itself, so the master stays free for
				// other orders.
				return RunningMode == SkillRunningMode.Command || RunningMode == SkillRunningMode.NonInterruptable ? Master.Brain : Entity.Brain;
			}
		}

		public float EffectiveRange {
			get {
				foreach (var cmp in skillComponents) {
					var rp = cmp as ISkillRangeProvider;
					if (rp != null) {
						return rp.EffectiveRange;
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// A Valid LocaContext is an error to show; LocaContext.Null means the skill can be
		/// performed. param is modified here: its target becomes the master for self-targeted
		/// skills or when neither a target nor a position is set.
		/// </summary>
		public virtual LocaContext CouldPerform (Skill.SkillData param)
		{
			if (param == null) {
				Warn ("Internal Error: CouldPerform called with null SkillData");
				return Loca.internal_error;
			}
			
			if (param.Target != null && !param.Target.IsValid ()) {
				Warn ("Internal Error: CouldPerform on invalid target '{0}'", param.Target);
				return Loca.casterror_invalid_target;
			}
			
			// replace target, if needed
			if (Entity.Has<SkillTargetSelf> ()) {
				param.Target = Master;
			} else if ((param.Target == null)  && (param.Position == Pos.Zero)){
				param.Target = Master;
			}
			
			SkillMaster mas = Master.Cmp<SkillMaster> ();
			if (!IsStandardAttack && mas != null && mas.PreventActiveSkills && !Entity.Has<SkillPermanentActive>()) {
				return Loca.casterror_prevented;
			}
		
			// When a SkillEvaluateCouldPerform component exists, it replaces all per-component
			// ISkillCouldPerform checks.
			if (performEvaluator != null) {
				var ret = performEvaluator.CouldPerform(param);
				if (ret.Valid)
					return ret;
			}
			else {
				foreach (var cmp in skillComponents) {
					var couldPerform = cmp as ISkillCouldPerform;
					if (couldPerform != null) {
						var ret = couldPerform.CouldPerform (param);
						if (ret.Valid) {
							if (Master.Has<FightActivity>())
								Master.Fight.DLog("{0}.CouldPerform = {1}", cmp.GetType().Name, ret.LocaId);
							return ret;
						}
					}
				}
			}
			
			MovementNeedEn needToMove = CheckReachTarget(param, false);
			if (needToMove == MovementNeedEn.CannotMove) {
				return Loca.casterror_out_of_range;
			}
			
			return LocaContext.Null;
		}
		public enum MovementNeedEn
		{
			NoNeed,
			ShouldMove,
			CannotMove
		}


		public MovementNeedEn CheckReachTarget (SkillData data, bool extendRange)
		{
			float range = EffectiveRange;
			// -1 means no component provides a range; the skill never asks for movement.
			if (range == -1) {// do not make any move instructions
				return MovementNeedEn.NoNeed;
			}else if (range == 0 || (data.Target.IsValid () && data.Target.Has<CannotBeAttackedByRangedCombat> ())) {
				//must move directly to the target, thus it ignores line of sight
				if (!data.Target.IsValid () || data.Target.Combat == null || Master.Combat == null)
					return MovementNeedEn.CannotMove;
				if (Master.Combat.InCloseCombatWith (data.Target.Combat)) {
					return MovementNeedEn.NoNeed;
				} else if (extendRange && data.Position.InRange (Master.Location.Position, 3)) {
					return MovementNeedEn.NoNeed;
				}
			} else {
				if (extendRange) {
					// extendRange adds a 3-unit tolerance, e.g. range 5 becomes 8. It also skips
					// the line-of-sight check for positions.
					range = range + 3;
				}
				
				if (data.Target.IsValid ()) {
					if (data.Target.Combat != null && Master.Combat != null && Master.Combat.InCloseCombatWith (data.Target.Combat)) {
						return MovementNeedEn.NoNeed;
					}else if (FightActivity.TargetInSightAndRange (Master, data.Target, range)) {
						return MovementNeedEn.NoNeed;
					}
				} else if (data.Position != Pos.Zero) {
					if (data.Position.InRange (Master.Location.Position, range) && (extendRange || ServerUtils.HasLineOfSight (Master, data.Position))) {
						return MovementNeedEn.NoNeed;
					}
				}
			}

			// .. if not, move towards.
			// If we do not want to move, we need to be able to confirm whether we would be there now
			// so this hack examines the desired place and checks if we can cast there, including line of sight
			// This has the side effect that the posibility of the skill means it can cast from there.
			if (data.Position == Master.Location.Position) {
				Master.Location.Warn ("Trying to move to the same position {2} as {0} but we ({1}) are not in close combat. SkillRange: {3}", data.Target, Master, data.Position, range);
				return MovementNeedEn.NoNeed;
			}

			if (Master.Location.CanNotMove) {
				return MovementNeedEn.CannotMove;
			}
			
			var mover = Master.Cmp<Mover> ();
			if (mover == null || mover.Immobilized) {
				return MovementNeedEn.CannotMove;
			} else if (data.Position == Pos.Zero || !Master.IsReachable (data.Position)) {
				return MovementNeedEn.CannotMove;
			} else {
				return MovementNeedEn.ShouldMove;
			}
		}


		// These functions are implementing the skill casting logic
		// when the unit arrives at the casting destination, 
		// this function will call the next step
		public BrainInstruction OnPreparing ()
		{
			MovementNeedEn needToMove = CheckReachTarget(Data, false);
			
			// null lets Perform continue with the component preparing steps in the same call.
			if (needToMove == MovementNeedEn.NoNeed) {
				return null;
			} else if (needToMove == MovementNeedEn.CannotMove) {
				return Abort ("Cannot reach target " + Data);
			} else {
			
				var master = Master.Cmp<CloseCombatTracker>();
				Location targetLocation;
				if (Data.Target.IsValid()) {
					targetLocation = Data.Target.Location;
					if (Data.Target.Has<ServerNavAgent>() && !targetLocation.CanNotMove) {
						var follower = Master.Cmp<Follower>();
						if (follower != null) {
							// Range is polled every 0.3 s so the follow or move stops as soon as
							// the target is in sight and range. Every 1.8 s the order is aborted
							// if the fight finds a better target.
							if(EffectiveRange > 0)
								follower.Thought.Every (0.3f).When (TargetInSightAndRange).Stop();

							follower.Thought.Every (1.8f).When (Master.Fight.HaveBetterTarget).Abort ();
							
							if(master != null) {
								// The close-combat thought is created once per execution (OnPop
								// clears it). The event handler is unregistered when the follow or
								// move thought finishes.
								if(!onEnterCloseCombat.IsValid())
									onEnterCloseCombat = follower.Thought.WhenTriggered("OnEnterCloseCombat").Stop();
								master.OnEnterCloseCombat.Register(OnEnterCloseCombat);
								follower.Thought.WhenFinished().Do(UnregisterOnEnterCloseCombat);
							}

							return Follow (targetLocation, 0);
						}
					}
				}
				
				var mover = Master.Cmp<Mover> ();
				if(EffectiveRange > 0)
					mover.Thought.Every (0.3f).When (TargetInSightAndRange).Stop();

				mover.Thought.Every (1.8f).When (Master.Fight.HaveBetterTarget).Abort ();
				if(master != null && Data.Target.IsValid()) {
					if(!onEnterCloseCombat.IsValid())
						onEnterCloseCombat = mover.Thought.WhenTriggered("OnEnterCloseCombat").Stop();
					master.OnEnterCloseCombat.Register(OnEnterCloseCombat);
					mover.Thought.WhenFinished().Do(UnregisterOnEnterCloseCombat);
				}
				return Move (Data.Position, 0);
			}
		}

		[Persist, Hidden]
		Thought onEnterCloseCombat;
		
		void OnEnterCloseCombat(Combat other) {
			if(onEnterCloseCombat.IsValid() && Data.Target.IsValid() && other == Data.Target.Combat)
				onEnterCloseCombat.Trigger();
		}
		
		BrainInstruction UnregisterOnEnterCloseCombat() {
			// Master may already be invalid when the thought finishes or the skill pops.
			var master = Master.IsValid() ? Master.Cmp<CloseCombatTracker>() : null;
			if(master != null)
				master.OnEnterCloseCombat.Unregister(OnEnterCloseCombat); 
			return null;
		}

		bool TargetInSightAndRange ()
		{
			return CheckReachTarget(Data, false) == MovementNeedEn.NoNeed;
		}

		/// <summary>
		/// Stages fall through within a single call as long as every component returns null. A
		/// component returning an instruction pauses in that stage, and the next Perform resumes
		/// there. Stage is set before the OnStart callbacks, so stage events fire before components
		/// start.
		/// </summary>
		public BrainInstruction Perform ()
		{
			if (Stage == SkillStage.Preparing) {
				var onPreparing = OnPreparing ();
				if (onPreparing != null)
					return onPreparing;

				foreach (var cmp in skillComponents) {
					var instr = cmp.OnPreparing ();
					if (instr != null)
						return instr;
				}
				Stage = SkillStage.Casting;
				
				Log ("Casting stage");
				foreach (var cmp in skillComponents) {
					cmp.OnStartCasting ();
				}
			}
			
			if (Stage == SkillStage.Casting) {
				foreach (var cmp in skillComponents) {
					var instr = cmp.OnCasting ();
					if (instr != null)
						return instr;
				}
				Stage = SkillStage.Effect;
				Log ("Effect stage");
				foreach (var cmp in skillComponents) {
					cmp.OnStartEffect ();
				}
			}
			
			if (Stage == SkillStage.Effect) {
				foreach (var component in skillComponents) {
					var instr = component.OnEffect ();
					if (instr != null)
						return instr;
				}
				Stage = SkillStage.Unstarted;
			}

			return Stop ();
		}
		
		[RPCTarget]
		static void QueryCouldPerform (Player sendingPlayer, Skill[] skills, Entity target)
		{			
			foreach (var skill in skills) {
				if(!skill.IsValid())
					continue;
				// Valid means an error; the answer is true as soon as one valid skill has none.
				if (skill.CouldPerform (SkillData.FromTarget (target)).Valid)
					continue;
				
				RSkillCastMode.AnswerCouldPerform (sendingPlayer, target, true);
				return;
			}
			
			RSkillCastMode.AnswerCouldPerform (sendingPlayer, target, false);
		}

		public override string ToString ()
		{
			return (this.Entity != null ? this.Entity.ToString () : "<null>") + "." + GetType ().Name;
		}

		public override void OnPush ()
		{
			base.OnPush ();

			// Incremented before REffectStageReceiver.Init so receivers and any later OnHit carry
			// the new execution's id.
			executionId++;
			
			if (Data.Target == null && Data.Position == Pos.Zero) {
				Data.Target = Master;
			}

			Assert (Stage == SkillStage.Unstarted, "Skill was not started but is being pushed.");
			Assert (Data.Target == null || Data.Target.IsValid (), "Skill Target is an invalid entity");
			
			REffectStageReceiver.Init(this, Data, executionId, false);
			
			Stage = SkillStage.Preparing;
			Log ("Preparing stage");
			foreach (var cmp in skillComponents) {
				cmp.OnStartPreparing ();
			}
			
			// Must stay paired with the Decrement in OnPop; both check the same RunningMode.
			if (RunningMode == SkillRunningMode.NonInterruptable) {
				var con = Master.Cmp<RtsControlledActivity> ();
				if (con != null) {
					con.BlockUserInput.Increment();
				}
			}
			
			if (Master.Combat != null)
				Thought.WhenEvent<Combat.DiedFn, Combat, Combat>(Master.Combat.Died).Stop();

			Dirty_Skill.IsRunning(this, true);
		}
		
		public override void OnPop ()
		{
			base.OnPop ();

			UnregisterOnEnterCloseCombat();
			onEnterCloseCombat = null;
			Stage = SkillStage.Unstarted;
			Log ("End stage");
			foreach (var cmp in skillComponents) {
				cmp.OnEnd ();
			}
			
			// OnTargetLeft removes each entity from its list, hence the backward walk. Affected
			// entities are released first so components get their OnEntityUnaffected before the
			// lists are asserted empty.
			for (int i = affectedEntities.Count - 1; i >= 0; i--) {
				OnTargetLeft (affectedEntities[i]);
			}
			for (int i = possibleAffected.Count - 1; i >= 0; i--) {
				OnTargetLeft (possibleAffected[i]);
			}

			Assert (affectedEntities.Count == 0, "Some units are still affected: " + string.Join (", ", affectedEntities.Select (a => a.ToString ()).ToArray ()));
			Assert (possibleAffected.Count == 0, "Some units are still possible affected.");

			if (RunningMode == SkillRunningMode.NonInterruptable) {
				var con = Master.Cmp<RtsControlledActivity> ();
				if (con != null) {
					con.BlockUserInput.Decrement();
				}
			}

			Dirty_Skill.IsRunning(this, false);
		}
		
		[RPCTarget]
		public void Cancel ()
		{
			if (!Running || !Entity.Has<SkillToggleable> ())
				return;
			// The data is unused here, since a running toggleable skill only takes the stop path.
			ExecuteWithData(null, false, false);
		}

		[RPCTarget]
		void ToggleAutoCast ()
		{
			if (AllowAutoCast) {
				IsAutoCast = !IsAutoCast;
			}
		}
		
		[RPCTarget]
		void SetAutoCast (bool isSet)
		{
			IsAutoCast = isSet;
		}
		
		[RPCTarget]
		public static void ExecuteAll (Player player, Skill[] skills, SkillData data, bool queue)
		{
			// Given a set of castable skills, actually find one that can
			// be cast and execute it.
			// This function is not always able to find any skill that can cast. The only thing
			// we know at this point is that the skill could be executed, but maybe it fails,
			// and we don't want to try all skills
			// For example:
			//	cut works on one/two handed differently. cut sometimes fails to deal damage to target
			// 	cut could not be possible for some other, while another skill could be
			
			// examine each skill of the group (if only one skill is selected, the 
			// group will contain only one skill)
			if (skills == null || skills.Length == 0)
				return;
			
			// Only skills whose CouldPerform returns no error are candidates. With none, only the
			// first skill's error is shown.
			Skill[] couldPerform = skills.Where (s => s.CouldPerform (data).IsNull).ToArray ();
			if (couldPerform.Length == 0) { 
				LocaContext lc = skills[0].CouldPerform(data);
				if(lc.Valid) {
					// A cooldown error is not shown for skills that are recast by holding the
					// mouse.
					if(lc.LocaId != Loca.casterror_on_cooldown.id || !skills[0].Entity.Has<SkillCanBeRecastByHoldingMouse>())
						RPopup.Add(player, lc);
				}
				return;
			}
						
			var couldPerformError = LocaContext.Null;
			
			SkillMultiSelectionCastModeEn smcm = skills[0].multiSelectionCastMode;
			if(smcm == SkillMultiSelectionCastModeEn.All || skills.Length == 1) { // every skill
				for(int i = 0; i < couldPerform.Length; i++) {
					Skill skill = couldPerform[i];
					if(skill == null)
						continue;
					SkillData skillData = null;
					if(skills.Length == 1) {
						skillData = data;
					} else {
						// CouldPerform can rewrite Target, so each skill of a multi-selection gets
						// its own copy of the data. A single skill uses the caller's data
						// directly.
						Factory<SkillData>.Instance.CloneTo(data, ref skillData, null);
					}
					// couldPerformError keeps only the last result, so at most one error is shown
					// after the loop.
					couldPerformError = skill.CouldPerform(skillData);
					if(couldPerformError.Valid) {
						continue;
					}
					skill.ExecuteWithData(skillData, false, queue);
				}
			} else if(smcm == SkillMultiSelectionCastModeEn.One) { // only one
				MultiSelectionPreferenceEn pref = skills[0].multiSelectionPreference;
				if(pref == MultiSelectionPreferenceEn.Anyone) {
					for(int i = 0; i < skills.Length; i++) {
						if(skills[i] != null) {
							LocaContext ce = couldPerformError = skills[i].CouldPerform(data);
							if(ce.IsNull) {
								skills[i].ExecuteWithData(data, false, queue);
								return;
							}
						}
					}
				} else if(pref == MultiSelectionPreferenceEn.NearestToTarget) {
					// Idle skills are preferred; only if none qualifies is a running one chosen.
					Skill mostFit = BrainUtils.FindNearest(skills[0].Entity.Owner, s => s.Master.Location.Position, skills.Where(s => !s.Running && s.CouldPerform(data).IsNull), data.Position, true);
					if(mostFit != null) {
						mostFit.ExecuteWithData(data, false, queue);
					} else {
						mostFit = BrainUtils.FindNearest(skills[0].Entity.Owner, s => s.Master.Location.Position, skills.Where(s => s.CouldPerform(data).IsNull), data.Position, true);
						if(mostFit != null) {
							mostFit.ExecuteWithData(data, false, queue);
						} else {
							couldPerformError = skills[0].CouldPerform(data);
						}
					}
				} else if(pref == MultiSelectionPreferenceEn.LowestHealth) {
					Skill mostFit = skills.Where(s => s.CouldPerform(data).IsNull).MinItem(s => s.Master.Combat.Health);
					if(mostFit != null) {
						mostFit.ExecuteWithData(data, false, queue);
					} else {
						couldPerformError = skills[0].CouldPerform(data);
					}
				}
			}
			if(couldPerformError.Valid) {
				if(couldPerformError.LocaId != Loca.casterror_on_cooldown.id || !skills[0].Entity.Has<SkillCanBeRecastByHoldingMouse>())
					RPopup.Add(player, couldPerformError);
			}
		}

		public enum MultiSelectionPreferenceEn
		{
			Anyone,
			NearestToTarget,
			LowestHealth
		}

		// Given a target, call the server to actually execute the skill on the server
		public void Execute (Entity target, Pos place, bool messageOnError = false)
		{
			SkillData data = target == null ? SkillData.FromPosition (place) : SkillData.FromTarget (target);
			ExecuteWithData (data, messageOnError, false);
		}
		
		public void ExecuteWithData (SkillData data, bool messageOnError = false, bool queue = false)
		{
			// A running toggleable skill is switched off instead of being started again.
			if (Entity.Has<SkillToggleable> () && Running) {

				StopSkill ();
			} else {
				// the else here solves the issue with toggling an already executing skill.
				// instead of canceling it (what we desire) it sets the skill data (selected 
				// target) and create (create from stored caster creature) a new skill after 
				// the old one will terminate (so the skill starts again)
				StartSkill (data, messageOnError, queue);
			}
		}
		
		public void StopSkill ()
		{
			Puppet casterPup = null;
			if (RunningMode == SkillRunningMode.Command) {
				casterPup = Master.Cmp<Puppet> ();
			} else {
				casterPup = Entity.Cmp<Puppet> ();
			}
			if (casterPup != null) {
				casterPup.ClearOrders ();
			}
			if (resetSkillTrigger.IsValid ()) {
				resetSkillTrigger.Trigger ();
			}
		}
		
		[ServerContextMenu]
		void _Test_StartOnMyself ()
		{
			StartSkill (SkillData.FromMyself (), false);
		}
		
		public void StartSkillOnMyself ()
		{
			StartSkill (SkillData.FromMyself (), false);
		}
		
		public void StartSkill (SkillData data, bool messageOnError = false, bool queue = false)
		{
			LocaContext couldPerformError = CouldPerform (data);
			if (couldPerformError.Valid) {
				if(messageOnError) {
					if(couldPerformError.LocaId != Loca.casterror_on_cooldown.id || !Entity.Has<SkillCanBeRecastByHoldingMouse>())
						RPopup.Add (Entity.Owner, couldPerformError);
				}
				Log("Did not start skill because: " + couldPerformError.LocaId);
				return;
			}
		
			// Register a thought for the skill entity that will stop the skill
			// so that this skill can be used in the brain when it wants to stop its priority
			if (!resetSkillTrigger.IsValid()) {
				if (Entity.Brain != null) {
					resetSkillTrigger = Entity.Brain.Thought.WhenTriggered ("ResetSkill").DoBrainWash();
				}
			}
			
			//don't interrupt a command such as "StopAttack" or special running modes
			if (RunningMode == SkillRunningMode.Background || RunningMode == SkillRunningMode.Passive) {
				// Background skills clear the master's current orders; Passive skills never
				// interrupt them.
				if(RunningMode != SkillRunningMode.Passive) {
					Puppet pup = Master.Puppet;
					if (pup != null && pup.BrainData != null && pup.BrainData.Running) {
						pup.ClearOrders ();
					}
				}
				// Background and Passive orders go to the skill entity's own puppet; all other
				// modes are ordered on the master's puppet.
				Entity.Puppet.SetOrderActivity (this, data, queue, false);
			} else {
				Master.Puppet.SetOrderActivity (this, data, queue, false);
			}
		}
		
		public class SkillData
		{
			[EvilRequireComponent(typeof(Location))]
			[Persist]
			Entity target;

			[Persist, HiddenUnless("Target", null)]
			Pos place;
			
			public SkillData ()
			{
			}

			public Entity Target {
				get {
					return target;
				}
				set {
					target = value;
				}
			}

			public Pos Position {
				get {
					// A valid target with a location always wins over the stored place, and the
					// position follows the target's movement. Pos.Zero serves as "no position"
					// elsewhere in this class.
					return target.IsValid () && target.Location != null ? target.Location.Position : place;
				}
			}

			public static SkillData FromMyself ()
			{
				return new SkillData ();
			}

			public static SkillData FromTarget (Entity target)
			{
				return new SkillData () { target = target };
			}

			public static SkillData FromPosition (Pos position)
			{
				return new SkillData () { place = position };
			}

			public override string ToString ()
			{
				return target == null ? place.ToString () : target.ToString ();
			}
		}
	}
}
