/*
 * Keeps a circle sensor of the aggro radius around an entity whose aggro radius is positive, and
 * sorts the combat components inside it by whether this entity's combat component can attack them.
 * Each entry that arrives through the sensor gets a RescanHelper, which re-checks only that one
 * target when its ignored, invisible, detected, death, revive or owner state changes. Changes to
 * this entity's own state re-check every target through RescanAll. A new aggro radius tears the
 * sensor down and builds one with the new size.
 */
using System;
using System.Collections.Generic;
using Seltalia.Shared;
using UnityEngine;

namespace Seltalia.Server
{
	public class AggroCanAttackTracker : SensorTracker<Combat>, IDisposable
	{
		/// <summary>
		/// Cleared at creation when the aggro radius is zero or less; the radius-change handler is
		/// only registered while active, so it stays false afterwards.
		/// </summary>
		bool active = true;
		/// <summary>
		/// Holds one helper per tracked target, found again by its toScan field when that target
		/// leaves, so that the same delegates can be unregistered.
		/// </summary>
		List<RescanHelper> rescanner = new List<RescanHelper>();

		public AggroCanAttackTracker()
		{
		}

		public override void OnEndCreate(bool isNewCreated)
		{
			if (Entity.Combat.AggroRadius <= 0)
				active = false;

			// Only a new creation builds a sensor here; after a load the persisted sensor field is
			// used. It has to be set before base.OnEndCreate, which calls InitSensor only when the
			// sensor is non-null.
			if (isNewCreated && Entity.Combat.AggroRadius > 0)
			{
				SetSensor();
			}

			if (active)
			{
				var cc = Entity.Combat;
				// Changes on this entity itself can change CanAttack against every target at once,
				// so they re-check the whole list.
				cc.Ignored.OnActivated.Register0_NonSerialized(RescanAll);
				cc.Ignored.OnDeactivated.Register0_NonSerialized(RescanAll);
				cc.Died.Register0_NonSerialized(RescanAll);
				cc.Revived.Register0_NonSerialized(RescanAll);
				cc.OwnerChangedByBuff.Register0_NonSerialized(RescanAll);
				cc.OnAggroRadiusChanged.Register_NonSerialized(OnAggroRadiusChanged);
			}

			base.OnEndCreate(isNewCreated);

			//re-register events after savegame load
			if (!isNewCreated && active && sensor != null)
			{
				// The helper list carries no Persist attribute, so after a load each target still
				// inside the sensor gets a fresh helper and fresh subscriptions.
				foreach (var s in sensor.CurrentlyInside)
				{
					var cc = s.Entity.Combat;
					if (cc != null)
					{
						RegisterEvents(cc);
					}
				}
			}
		}


		/// <summary>
		/// Runs every current occupant through the leave path before disabling the old sensor, then
		/// builds a sensor with the new radius and replays whatever it reports inside as entries.
		/// </summary>
		void OnAggroRadiusChanged()
		{
			if (sensor != null)
			{
				DeInitSensor();
				sensor.SetDisabled();
			}

			SetSensor();
			InitSensor();
		}

		void SetSensor()
		{
			sensor = new PhxCircleSensor(Entity.Combat.AggroRadius);
			sensor.SetParent(this);
			sensor.SetLocationComponent(this.Entity.Location);
			sensor.SetEnabledNoEvents();
		}


		/// <summary>
		/// Disables and drops the sensor of an active tracker; an inactive one leaves the field as
		/// it is.
		/// </summary>
		public void Dispose()
		{
			if(!active)
				return;
			
			if (sensor != null)
			{
				sensor.SetDisabled();
				sensor = null;
			}
		}

		public override bool IsApplicable(Combat e)
		{
			// An inactive tracker keeps every entry in the unapplicable list.
			if(!active)
				return false;

			return Entity.Combat.CanAttack(e);
		}


		protected override void RegisterEvents(Combat e)
		{
			if (!active)
				return;
			// Each target gets its own helper so that Rescan receives that target; the same helper
			// instance is needed to unregister the delegates later.
			var helper = new RescanHelper(this, e);
			rescanner.Add(helper);

			e.Ignored.OnActivated.Register_NonSerialized(helper.Rescan);
			e.Ignored.OnDeactivated.Register_NonSerialized(helper.Rescan);
			e.Entity.OnOwnerChanged.Register0_NonSerialized(helper.Rescan);
			e.Died.Register0_NonSerialized(helper.Rescan);
			e.Revived.Register0_NonSerialized(helper.Rescan);
			e.Invisible.OnActivated.Register_NonSerialized(helper.Rescan);
			e.Invisible.OnDeactivated.Register_NonSerialized(helper.Rescan);
			e.Detected.OnActivated.Register_NonSerialized(helper.Rescan);
			e.Detected.OnDeactivated.Register_NonSerialized(helper.Rescan);
			e.OwnerChangedByBuff.Register0_NonSerialized(helper.Rescan);
		}

		protected override void UnregisterEvents(Combat e)
		{
			// A target that is no longer valid keeps its helper in the list, and only the first
			// helper that matches the target is removed.
			if (!active || !e.IsValid())
				return;
			for (int i = 0; i < rescanner.Count; i++)
			{
				if (rescanner[i].toScan != e)
					continue;

				var helper = rescanner[i];
				e.Ignored.OnActivated.Unregister(helper.Rescan);
				e.Ignored.OnDeactivated.Unregister(helper.Rescan);
				e.Entity.OnOwnerChanged.Unregister(helper.Rescan);
				e.Died.Unregister(helper.Rescan);
				e.Revived.Unregister(helper.Rescan);
				e.Invisible.OnActivated.Unregister(helper.Rescan);
				e.Invisible.OnDeactivated.Unregister(helper.Rescan);

				e.Detected.OnActivated.Unregister(helper.Rescan);
				e.Detected.OnDeactivated.Unregister(helper.Rescan);

				e.OwnerChangedByBuff.Unregister(helper.Rescan);

				rescanner.RemoveAt(i);
				return;
			}
		}

		/// <summary>
		/// Binds the tracker to one target so that the events get a parameterless callback; its
		/// explicit validity follows the owning tracker.
		/// </summary>
		public class RescanHelper : IValidatableObject, IValidatableObjectExplicit
		{
			AggroCanAttackTracker parent;
			public Combat toScan;

			public RescanHelper(AggroCanAttackTracker p, Combat t)
			{
				parent = p;
				toScan = t;
			}

			public bool IsValidExplicit()
			{
				return parent.IsValid();
			}

			public void Rescan()
			{
				parent.Rescan(toScan);
			}
		}
	}
}
