/*
 * Dead-unit activity that resurrects the unit at a shrine. OnEndCreate registers a Died handler
 * that stamps the death time. Perform is called repeatedly: after a post-death delay it claims a
 * shrine, starts the resurrection and schedules PlaySpawn for the remaining time. It then moves
 * the body to the shrine. PlaySpawn sets a flag, so the next Perform revives the unit and stops.
 * OnPop releases the shrine and resets state unless a save is in progress.
 */
using System;
using System.Linq;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class ResurrectWhenKilled : Activity, IMonsterUpgraded, IActivityPerform, IActivityPriorized, IBrainDiedActivity, IBrainDescription
	{
		[Persist] [Description("Time after unit dies until it tries to find a spot on a graveyard to start resurrection.")]
		private float deadWaitingTime = 5;
		[Persist] [Description("Time it takes until the unit is resurrected, once it found a place on a graveyard")]
		private float resurrectionTime = 60f;
		[Hidden] [Persist]
		private float lastTimeDied = -1;
		[Persist]
		private int tombVisualRepresentation;
		[Persist] [Hidden] [SynchAttribute]
		private EvilShrine resurrectionSpot;
		[Persist] [AllowNull] [Constant] [EvilRequireComponent(typeof(ResearchItem))]
		private EntityTemplate researchTemplate;
		[Persist] [EvilRequireComponent(typeof(Buff))]
		private EntityTemplate buffAfterUpgrade;
		[Hidden] [Persist]
		private float resurrectStartTime = -1f;
		[Hidden] [Persist] [SynchAttribute]
		private bool playSpawnAfterResurrect;

		public ResurrectWhenKilled()
		{
		}

		#region IActivityPrioritized implementation

		public int ActivityPriority
		{
			get { return 0; }
		}

		#endregion

		public EvilShrine ResurrectionSpot
		{
			get { return resurrectionSpot; }
			set
			{
				ServerUtils.Set(this, 43263, ref resurrectionSpot, value);
			}
		}

		/// <summary>
		/// Example: 60 s base, room efficiency 0.5 and shrine speed factor 0.8 give 24 s. Without a
		/// valid spot, the unscaled base time is returned.
		/// </summary>
		public float EffectiveResurrectionTime
		{
			get
			{
				if (!ResurrectionSpot.IsValid()) return resurrectionTime;
				float fac = 1f;
				var room = Room.Get(ResurrectionSpot.Entity.Location.Tile);
				if (room != null) fac *= room.EfficiencyFactor;
				var stats = this.Entity.GetManager<PlayerStats>();
				if (stats != null) fac *= stats.EvilShrineSpeedFactor;
				return resurrectionTime * fac;
			}
		}

		/// <summary>
		/// Like the hospital check, this falls back to true whenever research can't be looked up.
		/// </summary>
		private bool isGraveyardResearched
		{
			get
			{
				if (researchTemplate == null) return true;
				if (World.Cmp<Graveyard>(Entity.Owner) != null) return true;
				var menu = ManagerComponent<RingMenuManager>.GetInstance(Entity.Owner);
				if (menu == null) return true;
				var item = menu.GetItem(researchTemplate);
				if (item == null) return true;
				var r = item as ResearchItem;
				if (r == null) return true;
				return r.IsResearched || r.InResearch;
			}
		}

		private bool PlaySpawnAfterResurrect
		{
			get { return playSpawnAfterResurrect; }
			set { ServerUtils.Set(this, 41558, ref playSpawnAfterResurrect, value); }
		}

		#region IActivatyinfo implementation
		public ActivityInfo ActivityInfo
		{
			get
			{
				return new ActivityInfo() {
					ActivityDescription = Loca.activity_dead,
					ActivityType = ActivityTypeEn.NeedsHealingWhenKilled
				};
			}
		}
		#endregion

		public override void OnEndCreate(bool isNewCreated)
		{
			base.OnEndCreate(isNewCreated);
			// The handler is registered on every creation; the extra check covers a unit created
			// while already dead.
			this.Entity.Combat.Died.Register0(OnDied);
			if (isNewCreated && !Combat.IsAlive(this.Entity)) OnDied();
		}

		private void OnDied()
		{
			lastTimeDied = AI.Time;
		}

		public override void OnPush()
		{
			base.OnPush();
			this.PlaySpawnAfterResurrect = false;
		}

		public BrainInstruction Perform()
		{
			// The flag was set by PlaySpawn, so the resurrection is complete: the unit is revived
			// and the activity stops.
			if (PlaySpawnAfterResurrect)
			{
				Entity.Combat.Revive(100);
				return Stop();
			}
			if (Combat.IsAlive(this.Entity))
			{
				return Stop();
			}
			// During the delay it waits the full deadWaitingTime again, not the remainder: died at
			// 10, now 12, so the next check is at 17. A value of -1 means no death was recorded,
			// and no delay applies.
			if (lastTimeDied != -1 && AI.Time < lastTimeDied + deadWaitingTime)
			{
				return Wait(deadWaitingTime);
			}

			// Claims a new shrine unless this entity already holds one; in that case the shrine's
			// progress is reset to 0 instead.
			if (!this.ResurrectionSpot.IsValid() || this.ResurrectionSpot.CurrentlyResurrecting != Entity)
			{
				this.ResurrectionSpot = FindResurrectionSpot();
				if (!this.ResurrectionSpot.IsValid())
				{
					// With no free shrine, the entity is destroyed if graveyard research is
					// neither done nor running; otherwise it retries after 2–3 s.
					if (!isGraveyardResearched) World.Destroy(this.Entity);
					return Wait(RandomUtil.NextFloat(2f, 3f));
				}
				// The shrine gets 3 s more than the effective time, so its own timer outlasts the
				// PlaySpawn thought scheduled below.
				ResurrectionSpot.StartResurrection(Entity, this.EffectiveResurrectionTime + 3f);
			}
			else
			{
				this.ResurrectionSpot.ResurrectionProgress = 0;
			}
			RVisualRepresentationController.SetRepresentation(this.ResurrectionSpot, tombVisualRepresentation);
			// Set once per resurrection and reset by PlaySpawn and OnPop, so later Perform calls
			// schedule only what remains: 24 s effective, started 10 s ago, fires in 14 s, never
			// sooner than 0.01 s.
			if (resurrectStartTime == -1) resurrectStartTime = AI.Time;

			// wait at resurrection place
			var wait = EffectiveResurrectionTime;
			wait -= AI.Time - resurrectStartTime;

			Thought.Every(Math.Max(0.01f, wait)).Do(this.PlaySpawn).Once();
			var walk = this.Entity.CmpOrAdd<ProductionWalkBetweenWorkplaces>();
			walk.TeleportToWorkplace = true;
			// The body is teleported to the shrine's workstation; an abort there ends this Perform
			// step.
			return this.Wait(walk, this.ResurrectionSpot.Entity.Cmp<Workstation>(), BrainAbortAction.Abort);
		}

		public override void OnPop()
		{
			// Skipped while saving, so the shrine claim and timers stay in the saved state.
			if (!GameLogicServer.BeforeSave)
			{
				if (ResurrectionSpot != null)
				{
					if (this.ResurrectionSpot.CurrentlyResurrecting == Entity)
					{
						this.ResurrectionSpot.CancelResurrecting();
					}
					RVisualRepresentationController.SetRepresentation(this.ResurrectionSpot, 0);
				}
				ResurrectionSpot = null;
				PlaySpawnAfterResurrect = false;
				resurrectStartTime = -1f;
			}
		}

		private BrainInstruction PlaySpawn()
		{
			RMonsterSage_GameController.HackBlendIntoSpawn(this.Entity);
			PlaySpawnAfterResurrect = true;
			resurrectStartTime = -1;
			var spawn = this.Entity.Child<Skill>("Spawn");
			if (spawn != null)
			{
				return this.Wait(spawn, Skill.SkillData.FromMyself(), BrainAbortAction.Abort);
			}
			else return Wait();
		}

		private EvilShrine FindResurrectionSpot()
		{
			var graveyard = Room.Get<Graveyard>(this.Entity.Location.Tile);
			// Only a graveyard room of the same owner counts; the nearest usable shrine there wins
			// over a random one elsewhere.
			if (graveyard != null && graveyard.Entity.Owner == this.Entity.Owner)
			{
				var s = this.Entity.FindNearest(graveyard.Entity.Cmp<RoomCollection>().Workstations.OfType<EvilShrine>().Where(CanResurrectHere), true);
				if (s != null) return s;
			}
			var l = World.CmpList<EvilShrine>(this.Entity.Owner).Where(CanResurrectHere).ToList();
			if (l.Count == 0) return null;
			return l.RandomItem();
		}

		private bool CanResurrectHere(EvilShrine p)
		{
			// A shrine is usable if it is free or already resurrecting this entity.
			return !p.CurrentlyResurrecting.IsValid() || p.CurrentlyResurrecting == Entity;
		}

		#region IMonsterUpgraded implementation

		public void UpgradeMonsterTo(Entity e)
		{
			var s = e.Cmp<ResurrectWhenKilled>();
			// Checks this instance's buff template but schedules the upgraded entity's component,
			// which then applies its own template to its own entity next frame.
			if (s != null && buffAfterUpgrade != null)
			{
				AI.Updater.AddNextFrame(s.ApplyLevelUpBuff);
			}
		}

		private void ApplyLevelUpBuff()
		{
			Buff.Create(this.Entity, buffAfterUpgrade, this.Entity, 0f);
		}
		#endregion
	}
}
