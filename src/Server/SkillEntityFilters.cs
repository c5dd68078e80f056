/*
 * Entity filters that a skill consults through IsAffected to decide which candidate entities it
 * affects. Each filter tests one condition: life state, relation to the master, ownership,
 * components, unit type or movement. A filter whose answer can change while an entity stays a
 * candidate overrides RegisterEntityChanges to hook that entity's events to
 * Skill.CheckAffectedUnits. UnregisterEntityChanges undoes the same hooks.
 * SkillEntityFilterEveryEntityOnlyOnce also keeps state between calls: it fills that state in
 * OnEntityAffected and clears it in OnEnd.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public class SkillEntityFilterAliveEnemyNotInFogOfWar : SkillEntityFilter, ISkillEntityFilterAliveOrDeadProvider
	{
		public override bool IsAffected(Entity entity)
		{
			// Entities without a Combat are rejected. Otherwise the result depends on the entity
			// being Alive and being an enemy of the master.
			return entity.Combat != null && entity.Combat.Alive && Combat.AreEnemies(Skill.Master, entity);
		}

		public override void RegisterEntityChanges(Entity e)
		{
			// An owner change can flip enmity and death or revival flips Alive, so all three
			// events re-run Skill.CheckAffectedUnits. Only the owner hook applies to entities
			// without a Combat.
			e.OnOwnerChanged.Register0(Skill.CheckAffectedUnits);

			if (e.Combat != null)
			{
				e.Combat.Died.Register0(Skill.CheckAffectedUnits);
				e.Combat.Revived.Register0(Skill.CheckAffectedUnits);
			}
		}

		public override void UnregisterEntityChanges(Entity e)
		{
			e.OnOwnerChanged.Unregister(Skill.CheckAffectedUnits);

			if (e.Combat != null)
			{
				e.Combat.Died.Unregister(Skill.CheckAffectedUnits);
				e.Combat.Revived.Unregister(Skill.CheckAffectedUnits);
			}
		}
	}

	public class SkillEntityFilterAlive : SkillEntityFilter, ISkillEntityFilterAliveOrDeadProvider
	{
		public override bool IsAffected(Entity entity)
		{
			// Life state comes from Combat.IsAlive. The Died and Revived hooks below trigger
			// re-checks only when the entity has a Combat.
			return Combat.IsAlive(entity);
		}

		public override void RegisterEntityChanges(Entity e)
		{
			if (e.Combat != null)
			{
				e.Combat.Died.Register0(Skill.CheckAffectedUnits);
				e.Combat.Revived.Register0(Skill.CheckAffectedUnits);
			}
		}

		public override void UnregisterEntityChanges(Entity e)
		{
			if (e.Combat != null)
			{
				e.Combat.Died.Unregister(Skill.CheckAffectedUnits);
				e.Combat.Revived.Unregister(Skill.CheckAffectedUnits);
			}
		}
	}

	public class SkillEntityFilterAliveOrDead : SkillEntityFilter, ISkillEntityFilterAliveOrDeadProvider
	{
		public override bool IsAffected(Entity entity)
		{
			// Accepts every entity, so only the other filters narrow the selection.
			return true;
		}
	}

	public class SkillEntityFilterDead : SkillEntityFilter, ISkillEntityFilterAliveOrDeadProvider
	{
		public override bool IsAffected(Entity entity)
		{
			// Mirror of SkillEntityFilterAlive, with the same Died and Revived hooks.
			return !Combat.IsAlive(entity);
		}

		public override void RegisterEntityChanges(Entity e)
		{
			if (e.Combat != null)
			{
				e.Combat.Died.Register0(Skill.CheckAffectedUnits);
				e.Combat.Revived.Register0(Skill.CheckAffectedUnits);
			}
		}

		public override void UnregisterEntityChanges(Entity e)
		{
			if (e.Combat != null)
			{
				e.Combat.Died.Unregister(Skill.CheckAffectedUnits);
				e.Combat.Revived.Unregister(Skill.CheckAffectedUnits);
			}
		}
	}

	public class SkillEntityFilterInHomeRegion : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			// Compares against the home region of the owner of this component's Entity, not of the
			// candidate. An entity moving between regions re-runs CheckAffectedUnits through
			// OnRegionChanged.
			var region = Region.GetHomeRegion(Entity.Owner);
			return entity.Region == region;
		}

		public override void RegisterEntityChanges(Entity e)
		{
			e.OnRegionChanged.Register0(Skill.CheckAffectedUnits);
		}

		public override void UnregisterEntityChanges(Entity e)
		{
			e.OnRegionChanged.Unregister(Skill.CheckAffectedUnits);
		}
	}

	public class SkillEntityFilterHaveComponent : SkillEntityFilter
	{
		[Persist]
		[NeedsInterfaceOrBase(typeof (IComponent))]
		private System.Type component;

		public override bool IsAffected(Entity entity)
		{
			// Passes when the entity has a component of the configured type.
			return entity.Has(component);
		}
	}

	public class SkillEntityFilterHasPickupType : SkillEntityFilter
	{
		[Persist]
		private EvilHandPickupTypeEn pickupType;

		public override bool IsAffected(Entity entity)
		{
			// Entities without a Pickup are rejected before the type comparison.
			return entity.Pickup != null && entity.Pickup.PickupType == pickupType;
		}
	}

	public class SkillEntityFilterHaveAllComponents : SkillEntityFilter
	{
		[Persist]
		[NeedsInterfaceOrBase(typeof (IComponent))]
		private System.Type[] components;

		public override bool IsAffected(Entity entity)
		{
			// All configured types must be present: the first missing type returns false, and an
			// empty array lets every entity pass.
			foreach (var type in components)
			{
				if (!entity.Has(type))
				{
					return false;
				}
			}
			return true;
		}
	}

	public class SkillEntityFilterNeedsUnitType : SkillEntityFilter
	{
		[Persist]
		[UnitType]
		private string unitType;

		public override bool IsAffected(Entity entity)
		{
			return UnitType.HasType(entity, unitType);
		}
	}

	public class SkillEntityFilterMustNotHaveUnitType : SkillEntityFilter
	{
		[UnitType]
		[Persist]
		private string unitType;

		public override bool IsAffected(Entity entity)
		{
			// Negation of SkillEntityFilterNeedsUnitType, using the same UnitType.HasType test.
			return !UnitType.HasType(entity, unitType);
		}
	}

	public class SkillEntityFilterMustNotIgnoreTraps : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			// Rejects entities that carry an IgnoreTraps component.
			return !entity.Has<IgnoreTraps>();
		}
	}

	public class SkillEntityFilterEnemy : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			// Enmity is judged relative to the skill's master, and an owner change re-runs
			// CheckAffectedUnits.
			return Combat.AreEnemies(Skill.Master, entity);
		}

		public override void RegisterEntityChanges(Entity e)
		{
			e.OnOwnerChanged.Register0(Skill.CheckAffectedUnits);
		}

		public override void UnregisterEntityChanges(Entity e)
		{
			e.OnOwnerChanged.Unregister(Skill.CheckAffectedUnits);
		}
	}

	public class SkillEntityFilterFriend : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			// Same shape as SkillEntityFilterEnemy, but uses Combat.AreFriends.
			return Combat.AreFriends(Skill.Master, entity);
		}

		public override void RegisterEntityChanges(Entity e)
		{
			e.OnOwnerChanged.Register0(Skill.CheckAffectedUnits);
		}

		public override void UnregisterEntityChanges(Entity e)
		{
			e.OnOwnerChanged.Unregister(Skill.CheckAffectedUnits);
		}
	}

	public class SkillEntityFilterEnemyOrHasUnitType : SkillEntityFilterEnemy
	{
		[Persist]
		[UnitType]
		private string unitType;

		public override bool IsAffected(Entity entity)
		{
			// Passes enemies of the master or entities of the unit type. Only the owner-change
			// hook inherited from SkillEntityFilterEnemy is registered.
			return base.IsAffected(entity) || UnitType.HasType(entity, unitType);
		}
	}

	public class SkillEntityFilterOwningNonCharmed : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			// Compares with Skill.Owner. A charmed entity is rejected even when the owner matches.
			if (entity.Owner != Skill.Owner)
				return false;

			return !Combat.IsCharmed(entity);
		}
	}

	public class SkillEntityFilterOriginallyOwnedOrUncharmedFriends : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			// An entity with the master's owner passes even when charmed. Any other entity must be
			// an uncharmed friend of the master.
			return entity.Owner == Skill.Master.Owner || (!Combat.IsCharmed(entity) && Combat.AreFriends(Skill.Master, entity));
		}
	}

	public class SkillEntityFilterNotInFogOfWar : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			// Accepts every entity, and the empty overrides below register no events.
			return true;
		}

		public override void RegisterEntityChanges(Entity e) { }
		public override void UnregisterEntityChanges(Entity e) { }
	}

	public class SkillEntityFilterNotKnockbacked : SkillEntityFilter
	{
		public override bool IsAffected(Entity entity)
		{
			var nav = entity.Cmp<ServerNavAgent>();
			// Entities without a ServerNavAgent pass. Otherwise the Pushed bit of Movement must be
			// clear: Movement with Pushed set yields false.
			if (nav == null) return true;
			return (nav.Movement & MovementTypesEn.Pushed) == 0;
		}
	}

	public class SkillEntityFilterEveryEntityOnlyOnce : SkillEntityFilter
	{
		/// <summary>
		/// Entities affected at least once during the current run; cleared in OnEnd.
		/// </summary>
		private HashSet<Entity> already = new HashSet<Entity>();

		public override bool IsAffected(Entity entity)
		{
			// Currently affected entities keep passing, so re-checks don't drop them, but an
			// entity that left is refused afterwards. Example: A enters and is recorded, leaves,
			// then re-enters and fails, because it is in already but not in affectedEntities.
			return Skill.affectedEntities.Contains(entity) || !already.Contains(entity);
		}
		public override void OnEntityAffected(Entity e)
		{
			already.Add(e);
		}
		public override void OnEnd()
		{
			already.Clear();
		}
	}
}
