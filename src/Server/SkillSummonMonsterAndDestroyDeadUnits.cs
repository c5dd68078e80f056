/*
 * When the skill takes effect, turns dead units inside the target sensor into summoned monsters.
 * The sensor is enabled only for that moment, each unit currently inside is processed, and the
 * sensor is then disabled again. For each qualifying corpse, a monster from the summon template is
 * created at the corpse's location with the master recorded as its summoner, and the corpse is
 * destroyed after deadDespawnDelay. CannotDespawnForSummon marks corpses that have been used, so
 * each one summons only once.
 */
using System;
using System.Linq;
using Seltalia.Server;
using Seltalia.Shared;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Seltalia.Server
{
	public class SkillSummonMonsterAndDestroyDeadUnits : SkillComponent
	{
		[Persist, EvilRequireComponent (typeof(Location))]
		EntityTemplate summon;

		[Persist]
		PhxSensor targetSensor;

		[Persist]
		string dontCountUnitTypeAsDead;

		[Persist]
		float deadDespawnDelay = 1;

		public override void OnMasterInitialized ()
		{
			targetSensor.SetLocationComponent (Skill.Master.Location);
			targetSensor.SetParent (this);
		}

		void OnSensorEntered (PhxStimulus stimulus)
		{
			Entity entity = stimulus.Entity;

			// don't count alive or no destroy units!
			if (Combat.IsAlive(entity) || !entity.Has <DestroyWhenKilled>() || entity.Has<CannotDespawnForSummon>()) return;

			// An empty dontCountUnitTypeAsDead turns off the unit type exclusion.
			if (!string.IsNullOrEmpty (dontCountUnitTypeAsDead) && UnitType.HasType (entity, dontCountUnitTypeAsDead)) return;

			// BeginCreate and EndCreate wrap the setup, so the location and master are set before
			// creation is finished.
			var newMonster = Skill.Master.BeginCreate (summon);
			newMonster.Location.location = entity.Location.location;
			var createMonster = newMonster.Cmp<SummonedMonster> ();
			if (createMonster != null) {
				createMonster.Master = Skill.Master;
			}
			World.EndCreate (newMonster);
			AI.Updater.AddTimedEvent (DespawnTarget, deadDespawnDelay).Cookie = entity;
			// Marked right away, so a second effect before the delay ends does not summon again
			// from the same corpse.
			entity.Add<CannotDespawnForSummon> ();
		}

		void DespawnTarget (float timeLeft, Seltalia.Shared.Updater.TimedEvent timedEvent)
		{
			var entity = (Entity)timedEvent.Cookie;
			if (entity.IsValid ()) World.Destroy (entity);
		}

		public override void OnStartEffect()
		{
			targetSensor.SetEnabledNoEvents ();
			// Iterates a snapshot array of the units currently inside.
			foreach (var entity in targetSensor.CurrentlyInside.ToArray ()) {
				OnSensorEntered (entity);
			}
			targetSensor.SetDisabled ();
		}
	}

	[Hidden]
	public class CannotDespawnForSummon : IComponent, IValidatableObject
	{
		public Entity Entity { get; private set; }
	}
}
