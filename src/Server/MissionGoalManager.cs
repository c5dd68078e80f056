namespace Seltalia.Server
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Seltalia.Server.Scripting;
	using Seltalia.Shared;

	/// <summary>
	/// Manages MissionGoals of a player.
	/// </summary>
	public class MissionGoalManager : ManagerComponent<MissionGoalManager>, IDisposable, IComponentCreationCallback
	{
		#region Persistent Fields

		/// <summary>
		/// All MissionGoals of this player.
		/// </summary>
		[Synch]
		[Hidden]
		[Persist]
		private List<MissionGoal> missionGoals = new List<MissionGoal>();

		/// <summary>
		/// All sectors.
		/// </summary>
		[Hidden]
		[Persist]
		private List<Sector> sectors = new List<Sector>();

		/// <summary>
		/// Stores which entities are pinged on the minimap.
		/// </summary>
		[Hidden]
		[Persist]
		private List<Pair<Entity, PingType>> pingedEntities = new List<Pair<Entity, PingType>>();

		/// <summary>
		/// The time it takes until a ping disappears.
		/// </summary>
		[Persist]
		private float pingLifeTime = 5;

		#endregion

		/// <summary>
		/// The latest lifetime timer of each ping, null for a permanent one. Not saved: after a load a
		/// ping's timer finds no entry and removes the ping.
		/// </summary>
		private readonly Dictionary<Pair<Entity, PingType>, Updater.TimedEvent> pingTimers = new Dictionary<Pair<Entity, PingType>, Updater.TimedEvent>();

		/// <summary>
		/// Call this to allow you to register a global MissionGoal state change event.
		/// </summary>
		public static EventRegistrar<Action<MissionGoal>, MissionGoal> MissionGoalStateChanged
		{
			get
			{
				// The null sender makes this registrar global, and UpdateMissionGoal raises it for
				// every manager. A new registrar is built on each access.
				return new EventRegistrar<Action<MissionGoal>, MissionGoal>(null, "MissionGoalStateChanged");
			}
		}

		/// <summary>
		/// Call this to allow you to register a MissionGoalManager specific countdown.
		/// </summary>
		public EventRegistrar<Action<MissionGoal>, MissionGoal> CountdownOver
		{
			get
			{
				return new EventRegistrar<Action<MissionGoal>, MissionGoal>(this, "CountdownOver");
			}
		}

		/// <summary>
		/// Call this to allow you to register a MissionGoalManager specific goal achieved event.
		/// </summary>
		public EventRegistrar<Action<MissionGoal>, MissionGoal> GoalAchieved
		{
			get
			{
				return new EventRegistrar<Action<MissionGoal>, MissionGoal>(this, "GoalAchieved");
			}
		}

		/// <summary>
		/// After creation we need to fill the missionGoals-list.
		/// </summary>
		/// <param name="isNewCreated">True if the component is new.</param>
		public void OnEndCreate(bool isNewCreated)
		{
			// Only a new component gathers goals and sectors; a loaded one keeps its persisted
			// lists.
			if (isNewCreated)
			{
				this.missionGoals = new List<MissionGoal>();

				ScriptManager sm = World.Cmp<ScriptManager>();
				// Without a ScriptManager neither goals nor sectors are gathered.
				if (sm != null)
				{
					this.AddMissionGoals(sm);

					foreach (FlagPole fp in World.CmpList<FlagPole>())
					{
						if (fp.Sector != null)
						{
							// Several flag poles can share a sector. Storing it once keeps each
							// sector subscribed once.
							this.sectors.AddUniqueRef(fp.Sector);
						}
					}

					for (int i = 0; i < this.sectors.Count; ++i)
					{
						this.sectors[i].OwnerChanged += this.SectorOwnerChanged;
					}
				}
			}

			// Runs on load as well, resending every persisted ping to the client.
			for (int i = 0; i < pingedEntities.Count; ++i)
			{
				RMissionGoalManagerClient.AddPing(this, pingedEntities[i].First, pingedEntities[i].Second, true);
			}
		}

		/// <summary>
		/// Adds the mission goals to the player.
		/// </summary>
		/// <param name="sm">The script manager.</param>
		private void AddMissionGoals(ScriptManager sm)
		{
			// A goal already in the list is reported and skipped, and the remaining variables are
			// still added.
			foreach (IScriptVariable variable in sm.aGlobalScriptVariables.Values.Where(v => v is MissionGoalVariable))
			{
				if (!this.missionGoals.AddUniqueRef(((MissionGoalVariable)variable).GetRawValue()))
				{
					this.Error("MissionGoal id duplicate: " + variable + "'s title id already used!");
				}
			}
		}

		/// <summary>
		/// Updates the values of a given mission goal to the owner.
		/// </summary>
		/// <param name="goal">The MissionGoal which props should be updated.</param>
		public void UpdateMissionGoal(MissionGoal goal)
		{
			RMissionGoalManagerClient.UpdateMissionGoal(this, goal);
			MissionGoalStateChanged.Raise(goal);
		}

		/// <summary>
		/// Updates the achieved and required value of a MissionGoal of type Collect.
		/// </summary>
		/// <param name="goal">The MissionGoal.</param>
		/// <param name="achieved">The amount of achieved collectables.</param>
		/// <param name="required">The required number of items.</param>
		public void UpdateCollectGoal(MissionGoal goal, int achieved, int required)
		{
			this.Assert(goal.type == MissionGoal.GoalType.Collect, goal + " is not a collect goal");
			// A negative argument keeps the current value, so UpdateCollectGoal(goal, -1, 10)
			// changes only required.
			goal.achieved = achieved < 0 ? goal.achieved : achieved;
			goal.required = required < 0 ? goal.required : required;
			RMissionGoalManagerClient.UpdateMissionGoal(this, goal);
			// Raised on every update while achieved is at least required, not only when the
			// threshold is first crossed. A required of 0 raises it at once.
			if (goal.achieved >= goal.required)
			{
				GoalAchieved.Raise(goal);
			}
		}

		/// <summary>
		/// Starts a countdown for a provided MissionGoal.
		/// </summary>
		/// <param name="goal">The MissionGoal of type Countdown.</param>
		/// <param name="time">The countdowns total duration.</param>
		public void StartCountdown(MissionGoal goal, float time)
		{
			this.Assert(goal.type == MissionGoal.GoalType.Countdown, goal + " is not a countdown goal");
			// With AI.Time at 100 and time 30, endTime becomes 130.
			goal.endTime = AI.Time + time;
			RMissionGoalManagerClient.UpdateMissionGoal(this, goal);
			// The goal rides in the cookie so the callback knows which goal ended. Starting a
			// countdown again leaves the earlier timer running as well.
			AI.Updater.AddTimedEvent(this.GoalCountdownOver, time).Cookie = goal;
		}

		/// <summary>
		/// Called when a countdown of a MissionGoal is over.
		/// </summary>
		/// <param name="timeLeft">The time that is left for execution.</param>
		/// <param name="timedEvent">The corresponding TimedEvent object.</param>
		private void GoalCountdownOver(float timeLeft, Updater.TimedEvent timedEvent)
		{
			MissionGoal goal = (MissionGoal)timedEvent.Cookie;
			// Only an Active goal raises CountdownOver. A goal that left that state before the
			// timer ran raises nothing.
			if (goal.state == MissionGoal.State.Active)
			{
				CountdownOver.Raise(goal);
			}
		}

		/// <summary>
		/// Updates the amount of owned and required sectors of a MissionGoal of type Sectors.
		/// </summary>
		/// <param name="goal">The MissionGoal.</param>
		/// <param name="owned">The amount of owned sectors.</param>
		/// <param name="required">The required number of sectors to own.</param>
		public void UpdateSectorGoal(MissionGoal goal, int owned, int required)
		{
			this.Assert(goal.type == MissionGoal.GoalType.Sectors, goal + " is not a sector goal");

			// A negative owned recounts the sectors whose owner matches this entity's owner.
			// Assigning owned only changes the local copy.
			goal.achieved = owned < 0 ? (owned = this.sectors.Count(s => s.Owner == this.Entity.Owner)) : owned;
			goal.required = required < 0 ? goal.required : required;
			RMissionGoalManagerClient.UpdateMissionGoal(this, goal);
			if (goal.achieved >= goal.required)
			{
				GoalAchieved.Raise(goal);
			}
		}

		/// <summary>
		/// Sector has changed its owner.
		/// </summary>
		/// <param name="sector">The sector.</param>
		/// <param name="newOwner">The new owner.</param>
		private void SectorOwnerChanged(Sector sector, OwnerEn newOwner)
		{
			// The owned count is taken once and shared by all sector goals, and -1 keeps each
			// goal's required value.
			int count = this.sectors.Count(s => s.Owner == this.Entity.Owner);
			foreach (MissionGoal goal in this.missionGoals.Where(m => m.type == MissionGoal.GoalType.Sectors))
			{
				this.UpdateSectorGoal(goal, count, -1);
			}
		}

		/// <summary>
		/// Unregisters all FlagPole delegates.
		/// </summary>
		public void Dispose()
		{
			// Null entries are skipped.
			for (int i = 0; i < this.sectors.Count; ++i)
			{
				if (this.sectors[i] != null)
				{
					this.sectors[i].OwnerChanged -= this.SectorOwnerChanged;
				}
			}
		}

		/// <summary>
		/// Adds a ping at an entities position.
		/// </summary>
		/// <param name="entity">The entity to ping.</param>
		/// <param name="pingType">The ping type to use.</param>
		/// <param name="permanent">If true the ping stays forever.</param>
		public void AddPing(Entity entity, PingType pingType, bool permanent)
		{
			Pair<Entity, PingType> pair = new Pair<Entity, PingType>(entity, pingType);
			// Re-adding an existing pair first removes it. The list then never holds the same pair
			// twice, and the client sees the removal before the new ping.
			if (pingedEntities.Contains(pair))
			{
				RemovePingWithType(entity, pingType);
			}

			pingedEntities.Add(pair);

			entity.OnBeforeDestroyed.Register(RemovePing);

			RMissionGoalManagerClient.AddPing(this, entity, pingType, false);

			Updater.TimedEvent timer = null;
			if (!permanent)
			{
				timer = AI.Updater.AddTimedEvent(DestroyPing, pingLifeTime);
				timer.Cookie = pair;
			}
			// Overwriting the entry marks any pending timer for this pair as stale. Permanent
			// pings store null, so an older timer cannot remove them.
			pingTimers[pair] = timer;
		}

		/// <summary>
		/// Adds a ping at a given position.
		/// </summary>
		/// <param name="position">The position where the ping should occur.</param>
		/// <param name="pingType">The type of ping we are about to start.</param>
		public void AddPing(Pos position, PingType pingType)
		{
			RMiniMapPing.PingAt(this.Entity.Owner, position, pingType, this.pingLifeTime);
		}

		/// <summary>
		/// Destroys a ping for an entity that was added with a certain ping type.
		/// </summary>
		/// <param name="timeLeft">The time left until destruction.</param>
		/// <param name="timedEvent">The timed event wrapping this callback.</param>
		private void DestroyPing(float timeLeft, Updater.TimedEvent timedEvent)
		{
			var pair = (Pair<Entity, PingType>)timedEvent.Cookie;
			Updater.TimedEvent timer;
			// A mismatch means a newer AddPing for this pair replaced the timer, or made the ping
			// permanent with a null entry, so this older timer must leave the ping alone.
			if (pingTimers.TryGetValue(pair, out timer) && timer != timedEvent)
			{
				// The ping was added again after this timer started.
				return;
			}

			pingTimers.Remove(pair);
			RemovePingWithType(pair.First, pair.Second);
		}

		/// <summary>
		/// Removes a ping using an entity.
		/// </summary>
		/// <param name="entity">The entity for which a ping should be destroyed.</param>
		public void RemovePing(Entity entity)
		{
			// Unregistered once here because this removes every ping of the entity.
			entity.OnBeforeDestroyed.Unregister(RemovePing);

			// Iterates backwards so RemoveAt does not skip the next element. pingTimers keeps its
			// entries; their timers later find no pair left to remove.
			for (int i = this.pingedEntities.Count - 1; i >= 0; --i)
			{
				var pair = this.pingedEntities[i];
				if (pair.First == entity)
				{
					RMissionGoalManagerClient.RemovePing(this, entity, this.pingedEntities[i].Second);
					this.pingedEntities.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Removes a ping with a certain given ping type for a certain entity.
		/// </summary>
		/// <param name="entity">The entity for which a certain ping type is used.</param>
		/// <param name="pingType">The pingtype to remove from entity.</param>
		public void RemovePingWithType(Entity entity, PingType pingType)
		{
			var pair = new Pair<Entity, PingType>(entity, pingType);

			int index = this.pingedEntities.IndexOf(pair);
			if (index >= 0)
			{
				this.pingedEntities.RemoveAt(index);
				RMissionGoalManagerClient.RemovePing(this, entity, pingType);

				// The destroy hook stays registered while the entity still has a ping of another
				// type.
				if (this.pingedEntities.Count(p => p.First == entity) == 0)
				{
					entity.OnBeforeDestroyed.Unregister(RemovePing);
				}
			}
		}
	}
}
