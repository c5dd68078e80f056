/*
 * Handles a combatant's death: on push it records whether the unit died inside its home region,
 * and adds inside deaths to a shared static list ordered by salary, highest first. For inside
 * deaths, PerformAll runs a despawn countdown. The countdown restarts while the unit is dragged
 * and is held while a living enemy of another owner is within the 8-unit sensor. For outside
 * deaths, it waits and then polls the owner's shrines about once a second to start a resurrection.
 * If nothing saves the unit, it calls World.Destroy on the activity; OnPop removes it from the
 * list, clears the shrine and disables the sensor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	[EvilRequireComponent(typeof(Combat))]
	[Description("Tries to get help from healer or worker to save the unit when the combatant dies in combat. If thats not possible for some time, destroy the unit")]
	public class NeedsHealingWhenKilled : Activity, IActivityPerformAll, IActivityPriorized, IBrainDiedActivity, IBrainDescription
	{
		/// <summary>
		/// Shared by all instances and holds only units that died inside, kept ordered by
		/// SortBySalary; entries leave only through OnPop.
		/// </summary>
		public static List<NeedsHealingWhenKilled> DyingUnits = new List<NeedsHealingWhenKilled>();

		[Persist] [AllowNull] [Constant] [EvilRequireComponent(typeof(ResearchItem))]
		private EntityTemplate researchTemplate;
		[Persist]
		private float timeUntilDespawn = 90f;
		[Persist] [Constant]
		private float timeUntilDespawnNoResearch = 6f;
		[Persist]
		private float timeUntilStartResurrectOutside = 10f;
		[Persist] [Synch] [Constant]
		private float timeResurrection = 60f;
		[Persist] [Hidden]
		private bool diedInside;
		[Persist] [Synch] [Hidden]
		private EvilShrine currentlyResurrectingShrine;
		[Persist] [Synch] [Hidden]
		private bool currentlyDragged;
		[Persist] [Hidden]
		private PhxCircleSensor enemyScanner;

		private EvilShrine CurrentlyResurrectingShrine
		{
			get { return currentlyResurrectingShrine; }
			set { ServerUtils.Set(this, 24400, ref currentlyResurrectingShrine, value); }
		}

		public bool CurrentlyDragged
		{
			get { return currentlyDragged; }
			set { ServerUtils.Set(this, 59590, ref currentlyDragged, value); }
		}

		/// <summary>
		/// Falls back to true whenever the check can't be made: no template configured, the owner
		/// already has a Hospital, no ring menu, or no matching research item. Otherwise it is true
		/// while the item is researched or in research.
		/// </summary>
		private bool isHospitalResearched
		{
			get
			{
				if (researchTemplate == null) return true;
				if (World.Cmp<Hospital>(Entity.Owner) != null) return true;
				var menu = ManagerComponent<RingMenuManager>.GetInstance(Entity.Owner);
				if (menu == null) return true;
				var item = menu.GetItem(researchTemplate);
				if (item == null) return true;
				var r = item as ResearchItem;
				if (r == null) return true;
				return r.IsResearched || r.InResearch;
			}
		}

		/// <summary>
		/// With the defaults this is 90 seconds once the hospital counts as researched, and 6
		/// seconds otherwise.
		/// </summary>
		private float effectiveTimeUntilDespawn
		{
			get { return isHospitalResearched ? timeUntilDespawn : this.timeUntilDespawnNoResearch; }
		}

		#region Activity implementation

		public override void OnPush()
		{
			base.OnPush();

			// A shrine already resurrecting this entity makes DiedOutside return true, so such a
			// unit never enters DyingUnits.
			CurrentlyResurrectingShrine = World.CmpList<EvilShrine>().FirstOrDefault(s => s.CurrentlyResurrecting == Entity);
			diedInside = !DiedOutside();

			// The Contains guard keeps a repeated push from adding the same activity twice, and
			// sorting after each add keeps the list ordered.
			if (diedInside && !DyingUnits.Contains(this))
			{
				DyingUnits.Add(this);
				DyingUnits.Sort(SortBySalary);
			}
		}

		protected virtual bool DiedOutside()
		{
			if (CurrentlyResurrectingShrine != null) return true;
			// Units without CommonBrainData are always treated as outside deaths.
			if (!Entity.Has<CommonBrainData>()) return true;
			// if we leave the home region we landed in the dungeon somewhere
			if (this.Entity.Region != Region.GetHomeRegion(this.Entity.Owner)) return true;
			return false;
		}

		public IEnumerable<BrainInstruction> PerformAll()
		{
			// Resurrection is already running on a shrine, so the activity only reports the brain
			// as dead.
			if (CurrentlyResurrectingShrine != null)
			{
				yield return BrainDead();
				yield break;
			}

			if (diedInside)
			{
				// The thought stops the activity if the entity teleports; leaving the using block
				// disposes it.
				using (Thought.WhenEvent(Entity.Location.OnTeleport).Stop())
				{
					// The sensor is persisted and created only once, so a reloaded activity reuses
					// the existing one.
					if (enemyScanner == null)
					{
						enemyScanner = new PhxCircleSensor(8f);
						enemyScanner.SetParent(this);
						enemyScanner.SetLocationComponent(Entity.Location);
						enemyScanner.SetEnabled();
					}

					// Counts down in 0.9 s steps, so 90 s takes about 100 waits. Dragging resets
					// the budget, re-reading it so research started meanwhile applies. A
					// qualifying enemy adds the step back, so time doesn't run down during combat.
					for (float timeLeft = effectiveTimeUntilDespawn; timeLeft >= 0; timeLeft -= 0.9f)
					{
						if (CurrentlyDragged) timeLeft = effectiveTimeUntilDespawn;
						else if (isHospitalResearched && enemyScanner.CurrentlyInside.Any(StopsFromDespawn)) timeLeft += 0.9f; // don't despawn in combat
						yield return Wait(0.9f);
					}
				}
				World.Destroy(this);
				yield break;
			}

			// died outside -> try to resurrect on any shrine

			using (Thought.WhenEvent(Entity.Location.OnTeleport).Stop())
			{
				yield return Wait(timeUntilStartResurrectOutside);
			}

			// One attempt per second: with research, 90 - 10 gives 80 shrine lookups. Without
			// research, 6 - 10 is negative, so the loop is skipped and the activity is destroyed
			// right after the initial wait.
			for (int i = 0; i < effectiveTimeUntilDespawn - timeUntilStartResurrectOutside; i++)
			{
				var shrine = GetShrine();
				if (shrine != null)
				{
					// The resurrection duration is scaled by the owner's shrine speed factor.
					shrine.StartResurrection(Entity, timeResurrection * Entity.GetManager<PlayerStats>().EvilShrineSpeedFactor);
					CurrentlyResurrectingShrine = shrine;
					yield return BrainDead();
					yield break;
				}
				using (Thought.WhenEvent(Entity.Location.OnTeleport).Stop())
				{
					yield return Wait(1f);
				}
			}
			
			World.Destroy(this);
		}

		private bool StopsFromDespawn(PhxStimulus e)
		{
			// Only living, hostile entities with a different owner hold off the despawn.
			return Combat.IsAlive(e.Entity) && Combat.AreEnemies(e.Entity, Entity) && e.Entity.Owner != Entity.Owner;
		}

		protected virtual EvilShrine GetShrine()
		{
			// Picks the first of the owner's shrines that has space; it is virtual so subclasses
			// can choose differently.
			return World.CmpList<EvilShrine>(Entity.Owner).FirstOrDefault(s => s.HasSpace());
		}

		public override void OnPop()
		{
			DyingUnits.Remove(this);
			this.CurrentlyResurrectingShrine = null;
			if (enemyScanner != null)
			{
				enemyScanner.SetDisabled();
				enemyScanner = null;
			}
			base.OnPop();
		}

		/// <summary>
		/// Comparing y to x instead of x to y sorts by descending salary.
		/// </summary>
		private int SortBySalary(NeedsHealingWhenKilled x, NeedsHealingWhenKilled y)
		{
			return MonsterPayday.GetSalary(y.Entity).CompareTo(MonsterPayday.GetSalary(x.Entity));
		}

		#endregion

		#region IActivityPriorized implementation

		public int ActivityPriority
		{
			get { return 0; }
		}

		#endregion

		#region IBrainDescription implementation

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
	}
}
