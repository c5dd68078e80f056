/*
 * Every 1.46 seconds after first creation, CheckUnitToHeal tests whether the entity is free to
 * heal. If it is, the entity casts its healing skill child on one friendly, visible, damaged unit
 * within scanRadius.
 */
using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	class HealUnitOutsideCombat : IComponent, IComponentCreationCallback
	{
		public Entity Entity { get; private set; }
		
        /// A healing skill child-entity should have this name.
		[Persist, OwnChild, EvilRequireComponent(typeof(Skill))]
		EntityTemplate healingSkill;
		[Persist]
		float scanRadius = 10;
		[NonSerialized]
		Skill skill;
		[Persist]
		bool allowSelfHealing = false;
		[Persist]
		float minEnergyPercent = 0;
		
		/// <summary>
		/// Looks up and caches the Skill component of the child made from healingSkill on first
		/// use. If the child or component is missing, the cache stays null, so the lookup and the
		/// assert repeat on every later access.
		/// </summary>
		Skill Skill
		{
			get 
			{ 
				if(skill == null)
				{
					var e = Entity.Child(healingSkill);
					skill = e == null ? null : e.Cmp<Skill>();
					LoggingBase<IComponent>.Assert(this, skill != null, "Could not find healing skill behind {0}", healingSkill);
				}
				return skill; 
			}
		}
		
		public void OnEndCreate (bool isNewCreated)
		{
			if (isNewCreated)
			{
				AI.Updater.AddPeriodicEvent(CheckUnitToHeal, 1.46f/* delay seconds */);
			}
		}
		
		void CheckUnitToHeal(float timeLeft, Updater.TimedEvent timedEvent)
		{
			if (Entity.Energy.RemainingPercent < minEnergyPercent)
				return;
			if(!Entity.Combat.Alive)
				return;
			// No heal starts while the entity is fighting, stunned or charmed, or while the
			// healing skill is already running.
			if(Entity.Fight.Running || Entity.Combat.Stunned || Combat.IsCharmed(Entity))
				return;
			if(Skill == null)
				return;
			if(Skill.Running)
				return;
			if(Entity.Puppet.HasOrders)
				return;
			// Under RTS control the unit heals on its own only when the skill is set to autocast.
			if(RtsControlledActivity.IsControlled(Entity) && !Skill.IsAutoCast)
				return;
			var healBrain = Entity.Cmp<HealingBrain>();
			if(healBrain != null && healBrain.Running)	       // if we've been ordered to heal another unit
				return;
			
			// If not in combat, look for people in range
            foreach (var c in BrainUtils.FindAround<Combat>(Entity.Location.Position, scanRadius))
			{
				// Only the first candidate that passes every check is healed, so at most one unit
				// gets healed per tick, in the order FindAround returns them.
				if(c == Entity.Combat && !allowSelfHealing) continue;
				if(!Combat.AreFriends(c.Entity, Entity)) continue;
				if(!ServerUtils.HasLineOfSight(Entity, c.Entity.Location.Position)) continue;
				
				if(c.DamageTaken == 0) continue;
				Skill.Execute(c.Entity, Pos.Zero, false);
				break;
			}
		}
	}
}
