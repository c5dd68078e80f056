using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Archeologists should disarm traps if combat is disabled for them.
	/// (It's not their fault if the trap isn't discovered before and it's part of the adventure.)
	/// 
	/// This behaviour shouldn't disarm any nearby thief traps.
	/// </summary>
	class DisarmTrapsOutsideCombat : Activity, IActivityPerformAll, IActivityPriorized, IBrainStartActivity
	{
		public int ActivityPriority {
			get { return 200; }
		}

		/// <summary>
		/// Could try and disarm a trap if it is not too far/can not find a noticed trap otherwise
		/// </summary>
		[Persist, Hidden]
		Entity bestTrapToDisarm;
		[Persist, Hidden]
		Entity currentTrapToDisarm;
		[Persist, EditorRadius("0.5,0,0.5")]
		float trapScanRange = 17;
		[Persist, OwnChild]
		EntityTemplate deactivateSkillTemplate;
		Skill deactivateSkill;

		public override void OnEndCreate (bool isNewCreated)
		{
			base.OnEndCreate (isNewCreated);
			if (!isNewCreated)
				return;
			AI.Updater.AddPeriodicEvent(ScanForTraps, 0.85f);
		}

		void ScanForTraps(float timeLeft, Updater.TimedEvent timedEvent)
		{
			var oldTrapToDisarm = bestTrapToDisarm;
			// The best trap is cleared before every check, so a dead unit or a missing skill
			// leaves no target.
			bestTrapToDisarm = null;
			
			if(!Combat.Alive)
				return;
			
			Log("Scanning for traps");
			
			if(!deactivateSkill.IsValid())
			{
				var skillChild = Entity.Child(deactivateSkillTemplate);
				deactivateSkill = skillChild == null ? null : skillChild.Cmp<Skill>();
			}
			if(!deactivateSkill.IsValid()) 
			{
				// Without the skill the interval is set to 0.
				timedEvent.Interval = 0;
				return;	
			}
				
			float trapSqDistance = float.MaxValue;
			foreach(var t in World.CmpList<Gimmick>())
			{
				if(!t.Entity.Location.Position.InRange(Entity.Location.Position, trapScanRange))
					continue;
				if (!deactivateSkill.IsAffected(t.Entity))
					continue;
				// A trap the skill could not perform on right now is skipped: a valid result from
				// CouldPerform is the reason why not.
				if (deactivateSkill.CouldPerform(Skill.SkillData.FromTarget(t.Entity)).Valid)
					continue;
				if(!Entity.IsReachable(t.Entity.Location.Position))
					continue;
				var dist = ServerUtils.DistancePath(ServerUtils.GetCostField(Entity), Entity.Location.Position, t.Entity.Location.Position);
				// Keeps the trap with the shortest path; despite the variable's name it holds path
				// length, not a squared distance.
				if(dist > trapSqDistance) continue;
				// We shouldn't go after traps further away than the disarm range:
				if(dist > trapScanRange * 2) continue;
				trapSqDistance = dist;
				bestTrapToDisarm = t.Entity;
			}
			if(oldTrapToDisarm != bestTrapToDisarm)
			{
				Log("Found a new trap to disarm {0}", bestTrapToDisarm);
			}
			// Rechecks the brain so this activity can start or stop as the target changes.
			Entity.Brain.CheckBrain();
		}
		
		Whiteboard GetWhiteboard()
		{
			var raidMember = Entity.Cmp<RaidMember>();
			if (raidMember != null && raidMember.Raid != null)
				return raidMember.Raid.Entity.CmpOrAdd<Whiteboard>();
			else
				return null;
		}

		public IEnumerable<BrainInstruction> PerformAll()
		{
			// Scans right away so the loop starts on fresh data instead of waiting for the next
			// periodic check.
			ScanForTraps(0,new Updater.TimedEvent());
			while (bestTrapToDisarm.IsValid())
			{
				if(!deactivateSkill.IsValid())
					yield return Abort();
				
				currentTrapToDisarm = bestTrapToDisarm;
				var w = GetWhiteboard();
				if (w != null)
					w.Offer("disarm_trap", currentTrapToDisarm);
				// Stops the skill early once a better trap shows up in the periodic scans.
				deactivateSkill.Thought.Every(0.1f).When(FoundBetterTrapToDisarm).Stop();
				yield return Wait(deactivateSkill, Skill.SkillData.FromTarget(currentTrapToDisarm), BrainAbortAction.Abort);
				// could also be that skill was aborted:
				if(FoundBetterTrapToDisarm()) 
				{
					yield return Wait(); // We start a new trap:
				}
				else
				{
					if(w.IsValid() && currentTrapToDisarm.IsValid())
					{
						if(currentTrapToDisarm.Cmp<Gimmick>().Deactivated || !Combat.IsAlive(currentTrapToDisarm))
							w.Remove("disarm_trap", currentTrapToDisarm);
						else Fail(this, "Bard successfully used deactivate trap on {0} but could not deactivate the trap.", currentTrapToDisarm);
					}
					yield return Wait(0.2f);
					// need to repeat the scan - there might be gimmicks outside the scan range:
					ScanForTraps(0,new Updater.TimedEvent());
				}
			}
			yield return Wait(5f);
		}

		public override void OnPop ()
		{
			base.OnPop ();

			var trapOffers = GetWhiteboard();
			if (trapOffers != null)
			{
				// Copied into an array first because removing entries changes the offer
				// collection.
				foreach(var ent in trapOffers.AllOffers("disarm_trap").ToArray())
					trapOffers.Remove("disarm_trap", ent);
			}
			currentTrapToDisarm = null;
		}

		public bool CanBeUsedAsStartActivity 
		{
			get {
				return deactivateSkill.IsValid() && bestTrapToDisarm.IsValid();
			}
		}
		
		private bool FoundBetterTrapToDisarm() 
		{
			return bestTrapToDisarm != currentTrapToDisarm;
		}
	}
}
