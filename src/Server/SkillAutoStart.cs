/*
 * Adds automatic start rules to a skill. Each class sets up a trigger in OnMasterInitialized: a
 * timed updater callback, a combat, click or pickup event, or a sensor. The trigger then starts
 * the skill through StartSkill or ExecuteWithData, using data from GetSkillData. Most handlers
 * first check Skill.Running or CouldPerform, and several assign the inherited target field before
 * building the data. Some starts are deferred to the next frame through AI.Updater. The first
 * class instead hands the skill to the entity's Brain as its start activity and destroys the
 * entity after the skill ends.
 */
using static Seltalia.Shared.Updater;
using Seltalia.Shared;
using System;
using System.Collections.Generic;

namespace Seltalia.Server
{
	/// <summary>
	/// Teaches the brain to run the skill endlessly.
	/// </summary>
	[EvilRequireComponent(typeof(Brain))]
	[Hidden]
	public class SkillAutoStartAndDestroyAfterFinish : SkillAutoStartComponent
	{
		public override void OnMasterInitialized()
		{
			// The assert only reports the problem; the null check below is what stops setup when
			// the entity has no Brain.
			Assert(Entity.Brain != null, "You really need to run AutoStartAndDestroy on its own entity. I will not destroy a child-Skill. Call Jordan for explanation." );

			if (Entity.Brain == null)
				return;

			// The skill's type and data become the brain's start activity and parameter. Both are
			// set before CheckBrain is queued, so the next-frame check sees them.
			Entity.Brain.StartActivity = Skill.GetType();

			Skill.SkillData data = GetSkillData();
			Entity.Brain.StartActivityParam = data;

			AI.Updater.AddNextFrame(CheckBrain);
		}

		/// <summary>
		/// Runs once on the next frame. The brain may be gone by then, so the null check is
		/// repeated here.
		/// </summary>
		private void CheckBrain(float timeLeft, TimedEvent timedEvent)
		{
			if (Entity.Brain == null)
				return;

			Entity.Brain.CheckBrain();
		}

		public override void OnEnd()
		{
			if (Entity.Brain == null)
				return;

			// The entity is queued for destruction, not destroyed at once, and its brain is
			// swapped to DoNothingBrain until then.
			World.DestroyNextFrame(Entity);

			// keep brain alive so that its components are still valid during startup
			Entity.CmpOrAdd<DoNothingBrain>();
			// Pointing the start activity at DoNothingBrain and dropping the data means the start
			// activity set in OnMasterInitialized no longer names this skill.
			Entity.Brain.StartActivity = typeof(DoNothingBrain);
			Entity.Brain.StartActivityParam = null;
		}
	}

	public class SkillStartWhenMasterDies : SkillAutoStartComponent
	{
		public override void OnMasterInitialized()
		{
			// Registering before the IsDead test covers two cases: a later death, and a master
			// already dead at setup.
			Skill.Master.Combat.Died.Register0(StartSkill);
			Skill.Assert(Skill.RunningMode == Skill.SkillRunningMode.Passive, "Only passive skills can be executed on died (SkillStartWhenMasterDies)");

			if (Skill.Master.Combat.IsDead())
				StartSkill();
		}

		private void StartSkill()
		{
			Log("SkillStartWhenMasterDies.StartSkill");

			// The start is deferred to the next frame instead of running inside the Died callback.
			// A skill that is already running is left alone.
			if (!Skill.Running)
				AI.Updater.AddNextFrame(StartSkillNextFrame);
		}

		void StartSkillNextFrame(float timeLeft, TimedEvent timedEvent)
		{
			Log("SkillStartWhenMasterDies.StartSkillNextFrame");
			Skill.ExecuteWithData(GetSkillData(), false);
		}
	}

	public class SkillStartAsSoonAsPossible : SkillAutoStartComponent
	{
		/// <summary>
		/// testInterval is the number of seconds between attempts, and Try may replace it with the
		/// remaining cooldown.
		/// </summary>
		[Persist]
		private float testInterval = 0.9f;
		[Persist] private bool	onlyIfAutoCast;
		[Persist] private bool   useAiEntitySelectorAsTarget;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized()
				;
			AI.Updater.AddNextFrame(Try);
		}

		public override void OnStartPreparing()
		{
			base.OnStartPreparing();
			// No attempts are made while the skill prepares and runs. OnEnd queues Try again, so
			// attempts resume right after each run.
			AI.Updater.RemoveEvent(Try);
		}

		public override void OnEnd()
		{
			base.OnEnd();
			AI.Updater.AddNextFrame(Try);
		}

		private void Try(float timeLeft, TimedEvent timedEvent)
		{
			// Each call starts from testInterval, so a cooldown-based interval from an earlier
			// call doesn't carry over.
			timedEvent.Interval = testInterval;

			if (onlyIfAutoCast && !Skill.IsAutoCast)
				return;

			Skill.SkillData data;
			if (useAiEntitySelectorAsTarget)
			{
				// The data comes from the master's Fight selection. If no skill is found, this
				// round is skipped.
				Pair<Skill, Skill.SkillData> result = Skill.Master.Fight.FindSkillAndData(false);
				if (result.First == null)
					return;
				data = result.Second;
			}
			else
				data = GetSkillData();

			// A null CouldPerform result lets the skill execute. Otherwise the next try waits for
			// any remaining cooldown: with testInterval 0.9 and 3.2 seconds of cooldown left, the
			// interval becomes 3.2.
			if (Skill.CouldPerform(data).IsNull)
				Skill.ExecuteWithData(data, false);
			else
			{
				SkillCooldown cooldown = Skill.Entity.Cmp<SkillCooldown>();
				if (cooldown != null && cooldown.CooldownRemaining > 0.0f)
					timedEvent.Interval = cooldown.CooldownRemaining;
			}
		}
	}

	public class SkillStartOnceWhenCreated : SkillAutoStartComponent
	{
		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			// The start waits one frame and is skipped if the skill is already running by then.
			AI.Updater.AddNextFrame(StartSkill);
		}

		private void StartSkill()
		{
			if (!Skill.Running)
				Skill.StartSkill(GetSkillData(), false);
		}
	}

	/// <summary>
	/// Triggers a skill when some unit is within a range of a certain type-parameters
	/// </summary>
	public class SkillStartWhenComponentInRange : SkillAutoStartComponent
	{
		[Persist]
		private float range;
		[Persist]
		private Type componentType;
		/// <summary>
		/// onlyEnemy defaults to true, so by default only enemies of the master count.
		/// </summary>
		[Persist]
		private bool onlyEnemy = true;

		private  SkillCooldown cooldown;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			// Polls every 0.4 seconds. The cooldown component is fetched once; if it is null, the
			// cooldown check is skipped.
			AI.Updater.AddPeriodicEvent(CheckForUnitType, 0.4f);
			cooldown = Skill.Entity.Cmp<SkillCooldown>();
		}

		private void CheckForUnitType(float timeLeft, TimedEvent timedEvent)
		{
			if (Skill.Running)
				return;

			if (cooldown != null && cooldown.CooldownRemaining > 0.0f)
				return;

			// The first component whose entity passes the enemy filter and lies within range
			// starts the skill and ends the scan.
			foreach (IComponent cmp in World.CmpList(componentType))
			{
				if ( onlyEnemy && !Combat.AreEnemies(cmp.Entity, Skill.Master))
					continue;
				if (cmp.Entity.Location.Position.InRange(Skill.Master.Location.Position, range))
				{
					Skill.StartSkill(GetSkillData(), false);
					return;
				}
			}
		}
	}

	public class SkillStartWhenUnitTypeInRange : SkillAutoStartComponent
	{
		[Persist]
		private float range;
		[UnitType]
		[Persist]
		private string unitType;
		[Persist]
		private bool onlyEnemy = true;

		private  SkillCooldown cooldown;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			AI.Updater.AddPeriodicEvent(CheckForUnitType, 0.4f);
			cooldown = Skill.Entity.Cmp<SkillCooldown>();
		}

		private void CheckForUnitType(float timeLeft, TimedEvent timedEvent)
		{
			if (Skill.Running)
				return;

			if (cooldown != null && cooldown.CooldownRemaining > 0.0f)
				return;

			// Same polling as the component variant, but UnitType components are first filtered by
			// the configured unitType string.
			foreach (UnitType ut in World.CmpList<UnitType>())
			{
				if (!ut.HasType(unitType))
					continue;

				if (onlyEnemy && !Combat.AreEnemies(ut.Entity, Skill.Master))
					continue;

				if (ut.Entity.Location.Position.InRange(Skill.Master.Location.Position, range))
				{
					Skill.StartSkill(GetSkillData(), false);
					return;
				}
			}
		}
	}

	public class SkillStartWhenEntersRoom : SkillAutoStartComponent
	{
		public enum TriggerTypeEn
		{
			Enemy,
			Friend,
			All,
		}

		[Persist]
		[Hidden]
		private PhxTileAreaSensor enterRoomSensor;
		[Persist]
		private TriggerTypeEn triggerOn;
		[Persist]
		private bool dontTriggerAgainUntilAllLeftRoom;

		/// <summary>
		/// insideRoom exists only when dontTriggerAgainUntilAllLeftRoom is set; its null value
		/// doubles as that flag in both handlers.
		/// </summary>
		[Hidden]
		[Persist]
		private HashSet<Entity> insideRoom;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();

			// The room is the TileArea on the master's tile. Without one, no sensor is built and
			// the skill never triggers.
			TileArea room = Room.Get<TileArea>(Skill.Master.Location.Tile);
			Assert( room != null, "SkillStartWhenEntersRoom needs its master {0} to be in a room", Skill.Master );
			if (room != null)
			{
				// surround the room

				enterRoomSensor = new PhxTileAreaSensor();
				enterRoomSensor.TileArea = room;
				enterRoomSensor.SetParent( this );
				enterRoomSensor.SetLocationComponent(Skill.Master.Location);
				enterRoomSensor.SensorEntered.Register(OnSensorEntered);
				// Leaving is only tracked when occupancy matters.
				if (dontTriggerAgainUntilAllLeftRoom)
				{
					insideRoom = new HashSet<Entity>();
					enterRoomSensor.SensorLeft.Register(OnSensorLeft);
				}
				enterRoomSensor.SetEnabled();
			}
		}

		void OnSensorLeft(PhxStimulus stimulus)
		{
			if (insideRoom != null)
				insideRoom.Remove(stimulus.Entity);
		}

		private void OnSensorEntered(PhxStimulus stimulus)
		{
			Entity e = stimulus.Entity;

			// All lets anyone through; Enemy and Friend return early unless Combat confirms that
			// relation to the master.
			switch (triggerOn)
			{
				case TriggerTypeEn.All:
					break;
				case TriggerTypeEn.Enemy:
					if (!Combat.AreEnemies(Skill.Master, e))
						return;
					break;
				case TriggerTypeEn.Friend:
					if (!Combat.AreFriends(Skill.Master, e))
						return;
					break;
			}

			// dontTriggerAgainUntilAllLeftRoom
			if (insideRoom != null)
			{
				// Entries for which Utils.IsNotValid holds are dropped first, so they can't keep
				// the room counted as occupied. Example: A enters an empty set and triggers; B
				// enters while A is inside and is only added; after both leave, C triggers again.
				insideRoom.RemoveWhere(Utils.IsNotValid);
				bool alreadyOccupied = insideRoom.Count > 0;
				insideRoom.Add(e);
				if (alreadyOccupied)
					return;
			}

			Skill.ExecuteWithData(GetSkillData(), false);
		}
	}

	public class SkillStartOnEnterCloseCombat : SkillAutoStartComponent
	{
		public override void OnMasterInitialized()
		{
			Skill.Master.Cmp<CloseCombatTracker>().OnEnterCloseCombat.Register( OnEnterCloseCombat );
		}

		/// <summary>
		/// Executes on every entry into close combat, with the opponent as target, and without a
		/// Running check.
		/// </summary>
		void OnEnterCloseCombat(Combat other)
		{
			target = other.Entity;
			Skill.ExecuteWithData(GetSkillData(), false);
		}
	}

	public class SkillStartOnDamaged : SkillAutoStartComponent
	{
		[Persist]
		bool triggerOnlyOnce;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			Skill.Master.Combat.DamageReceived.Register1(OnDamaged);
		}

		/// <summary>
		/// Damage without an attacker leaves target null.
		/// </summary>
		void OnDamaged(Combat attacker)
		{
			if (Skill.Running)
				return;

			Log("SkillStartOnDamaged: {0}", Skill);
			target = attacker == null ? null : attacker.Entity;
			Skill.SkillData data = GetSkillData();
			// The listener is removed only on a hit at which the skill could perform, so hits that
			// cannot start it keep the trigger armed.
			if (triggerOnlyOnce)
			{
				if (Skill.CouldPerform(data).IsNull)
					Skill.Master.Combat.DamageReceived.Unregister( OnDamaged );
			}
			Skill.ExecuteWithData(data, false);
		}
	}

	[EvilRequireComponent(typeof(EvilHandPickup))]
	public class SkillStartOnEvilInterest : SkillAutoStartComponent
	{
		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			// There are two hooks: the pickup asks for this skill's best target, and the master's
			// EvilInterestGenerator asks about one given entity.
			Entity.Pickup.OnDecideEvilInterest.Register(OnDecideEvilInterest);
			Skill.Master.CmpOrAdd<EvilInterestGenerator>().DecideEvilInterestFor.Register(OnDecideEvilInterestFor);
		}

		void OnDecideEvilInterestFor(Entity entity, EvilHandPickup.DecideEvilInterest decider)
		{
			if (entity == Skill.Master)
				return;

			target = entity;

			// As in Try, a null CouldPerform result means the skill can run, and a valid one
			// rejects the entity. Entities beyond EvilInterestDistance are rejected too.
			if (Skill.CouldPerform(GetSkillData()).Valid)
				return;

			float dist = Skill.Master.Location.Position.Distance(entity.Location.Position);
			if (dist > Constants.Instance.EvilInterestDistance)
				return;

			decider.Register( dist, entity, StartSkill, Skill.Master );
		}

		void OnDecideEvilInterest(EvilHandPickup.DecideEvilInterest decider)
		{
			// Picks the nearest entity the skill could perform on. It compares squared distances
			// and takes one square root for the winner. Example: candidates at 3 and 4 units give
			// 9 and 16, so the first wins and is registered with distance 3.
			List<Entity> list = BrainUtils.FindAround<Entity>( Skill.Master, Constants.Instance.EvilInterestDistance);
			float best = float.MaxValue;
			Entity bestEntity = null;
			foreach (Entity entity in list)
			{
				// target is set per candidate before GetSkillData; StartSkill assigns it again for
				// the entity the decider picks.
				target = entity;
				if (Skill.CouldPerform(GetSkillData()).Valid)
					continue;
				float dist = Skill.Master.Location.Position.DistanceSq(entity.Location.Position);
				if (dist < best)
				{
					best = dist;
					bestEntity = entity;
				}
			}
			if (bestEntity != null)
				decider.Register( best.Sqrt(), bestEntity, StartSkill );
		}

		void StartSkill(Entity e)
		{
			target = e;
			Skill.ExecuteWithData(GetSkillData(), false);
		}
	}

	public class SkillStartWhenSomeoneMoveNearby : SkillAutoStartComponent
	{
		[Persist] [NoAllowNull] private PhxSensor sensor;

		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			// Without a configured sensor, setup fails and nothing is registered.
			if (sensor == null)
			{
				Fail("You forgot to configure a sensor for SkillStartWhenSomeoneMoveNearby of skill {0}", this);
				return;
			}

			sensor.SetParent(this);
			sensor.SetLocationComponent( Skill.Master.Location );
			// An entity gets a location listener when it enters the sensor and loses it when it
			// leaves, so movement only counts while it is inside.
			sensor.SensorEntered.Register(OnSensorEntered);
			sensor.SensorLeft.Register(OnSensorLeft);
			sensor.SetEnabled();
		}

		private void OnSensorLeft(PhxStimulus stimulus)
		{
			stimulus.Entity.Location.OnLocationChanged.Unregister(OnLocationChanged);
		}

		private void OnSensorEntered(PhxStimulus stimulus)
		{
			stimulus.Entity.Location.OnLocationChanged.Register(OnLocationChanged);
		}

		/// <summary>
		/// Every location change of such an entity executes the skill with it as target, unless the
		/// skill is already running.
		/// </summary>
		public void OnLocationChanged(PosHead oldLocation, Entity e)
		{
			if (Skill.Running)
				return;

			target = e;
			Skill.ExecuteWithData(GetSkillData(), false);
		}
	}

	public class SkillStartWhenEvilHandInteracted : SkillAutoStartComponent
	{
		public override void OnMasterInitialized()
		{
			base.OnMasterInitialized();
			EvilHandInteractable interactable = Skill.Master.Cmp<EvilHandInteractable>();
			// A master without EvilHandInteractable silently gets no click trigger.
			if (interactable == null)
				return;
			interactable.OnClicked.Register(OnClick);
		}

		void OnClick()
		{
			if (Skill.Running)
				return;
			Skill.StartSkill(GetSkillData(), false);
		}
	}

}
