/*
 * Splits the T components found on entities inside a physics sensor into an applicable list and an
 * unapplicable list, both persisted. OnEnterSensorTracker and OnLeftSensorTracker fire only when
 * an entry joins or leaves the applicable list. Sensor enter and leave events, and an entity's
 * destruction, drive Add and Remove. Subclasses decide membership through IsApplicable and move
 * entries between the lists with Rescan or RescanAll. A fresh component takes its sensor from
 * PhxStimulus and replays the current occupants, while after a load OnAfterLoadRegisterEvents
 * subscribes the handlers again.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	public abstract class SensorTracker<T> : IComponent, IComponentCreationCallback, IComponentRegisterEventsAfterLoad, IValidatableObject where T : IValidatableObject
	{
		protected SensorTracker()
		{
		}

		public Entity Entity { get; private set; }

		[Persist] [Hidden]
		protected PhxSensor sensor;

		[Persist] [Hidden] 
		private List<T> unapplicable = new List<T>();

		[Persist] [Hidden] 
		private List<T> applicable = new List<T>();

		public virtual void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated)
			{
				if (sensor == null)
				{
					var ps = Entity.Cmp<PhxStimulus>();
					if (ps != null)
						sensor = ps.Sensor;
				}

				if (sensor != null)
				{
					InitSensor();
				}
			}


			// Runs on load as well, dropping entries whose objects became invalid.
			unapplicable.RemoveAll(Utils.IsNotValid);
			applicable.RemoveAll(Utils.IsNotValid);
		}

		public void OnAfterLoadRegisterEvents()
		{
			if (sensor != null)
			{
				sensor.SensorEntered.Register_NonSerialized(OnCandidateEnter_NonSerialized);
				sensor.SensorLeft.Register_NonSerialized(OnCandidateLeft_NonSerialized);
			}
		}

		/// <summary>
		/// Treats every occupant as leaving, so applicable ones raise leave callbacks and
		/// subclasses drop their per-entry subscriptions; the sensor must be non-null.
		/// </summary>
		protected void DeInitSensor()
		{
			foreach (var s in sensor.CurrentlyInside)
			{
				OnCandidateLeft_NonSerialized(s);
			}

			sensor.SensorEntered.Unregister(OnCandidateEnter_NonSerialized);
			sensor.SensorLeft.Unregister(OnCandidateLeft_NonSerialized);
		}


		/// <summary>
		/// Subscribes first, then feeds the occupants already inside through the enter path as if
		/// they had just entered.
		/// </summary>
		protected void InitSensor()
		{
			sensor.SensorEntered.Register_NonSerialized(OnCandidateEnter_NonSerialized);
			sensor.SensorLeft.Register_NonSerialized(OnCandidateLeft_NonSerialized);

			//in case of loading, events should be registered already
			foreach (var s in sensor.CurrentlyInside)
			{
				OnCandidateEnter_NonSerialized(s);
			}
		}

		protected virtual void OnEnterSensorTracker(T e)
		{
		}

		protected virtual void OnLeftSensorTracker(T e)
		{
		}

		void OnCandidateEnter_NonSerialized(PhxStimulus stimulus)
		{
			// Entities without a T component are ignored on enter and on leave alike.
			var lc = stimulus.Entity.Cmp<T>();
			if (lc != null)
			{
				Add(lc);
				// Destruction is routed into the leave path so that entries don't outlive their
				// entity.
				stimulus.Entity.OnBeforeDestroyed.Register(OnBeforeDestroyed);
			}
		}

		void OnCandidateLeft_NonSerialized(PhxStimulus stimulus)
		{
			var lc = stimulus.Entity.Cmp<T>();
			if (lc != null)
			{
				Remove(lc);
				stimulus.Entity.OnBeforeDestroyed.Unregister(OnBeforeDestroyed);
			}
		}

		void OnCandidateEnter(PhxStimulus stimulus)
		{
		}

		void OnCandidateLeft(PhxStimulus stimulus)
		{
		}

		void OnBeforeDestroyed(Entity sender)
		{
			var sc = sender.Cmp<PhxStimulus>();
			if (sc != null)
			{
				OnCandidateLeft_NonSerialized(sc);
			}
		}

		public virtual bool IsApplicable(T e)
		{
			return true;
		}


		public void Rescan(T e)
		{
			//if valid and applicable then there should be an entry in 'applicable'
			//if valid but unapplicable then there should be an entry in 'unapplicable'

			//so if an entry in 'appliacble' exists then it should be applicable
			//same with 'unapplicable' so it should be invalid or unapplicable

			var indexInApplicables = applicable.IndexOf(e);
			// Only moves entries between the two lists; a target in neither list is left alone.
			// Example: an applicable target becomes unattackable, so it moves to unapplicable and
			// leave is raised.
			var app = IsApplicable(e);
			if (indexInApplicables != -1 && !app)
			{
				applicable.RemoveAt(indexInApplicables);
				unapplicable.Add(e);
				OnLeftSensorTracker(e);
			}
			else if (indexInApplicables == -1 && app)
			{
				if (unapplicable.Remove(e))
				{
					applicable.Add(e);
					OnEnterSensorTracker(e);
				}
			}
		}

		public void RescanAll()
		{
			List<T> newApplicable = null;
			List<T> deApplicable = null;
			// Entries promoted by the first loop are appended past this count, so the second loop
			// checks only earlier entries. Both loops run backwards so that RemoveAt skips
			// nothing.
			int currentApplicableCount = this.applicable.Count;

			for (int i = unapplicable.Count - 1; i >= 0; i--)
			{
				if (IsApplicable(unapplicable[i]))
				{
					applicable.Add(unapplicable[i]);

					if (newApplicable == null)
						newApplicable = new List<T>();
					newApplicable.Add(unapplicable[i]);

					unapplicable.RemoveAt(i);
				}
			}

			for (int i = currentApplicableCount - 1; i >= 0; i--)
			{
				if (!IsApplicable(applicable[i]))
				{
					unapplicable.Add(applicable[i]);

					if (deApplicable == null)
						deApplicable = new List<T>();
					deApplicable.Add(applicable[i]);

					applicable.RemoveAt(i);
				}
			}



			// Callbacks run only after both lists are settled, with enters raised before leaves.
			if (newApplicable != null)
			{
				foreach (var e in newApplicable)
				{
					OnEnterSensorTracker(e);
				}
			}

			if (deApplicable != null)
			{
				foreach (var e in deApplicable)
				{
					OnLeftSensorTracker(e);
				}
			}
		}

		protected virtual void RegisterEvents(T e)
		{
		}

		protected virtual void UnregisterEvents(T e)
		{
		}


		void Add(T e)
		{
			// Every candidate is subscribed whether it is applicable or not, so either kind can be
			// rescanned later.
			RegisterEvents(e);
			if (IsApplicable(e))
			{
				applicable.Add(e);
				OnEnterSensorTracker(e);
			}
			else
			{
				unapplicable.Add(e);
			}
		}

		void Remove(T e)
		{
			UnregisterEvents(e);
			// Leave is raised only for an entry that was applicable.
			if (applicable.Remove(e))
			{
				OnLeftSensorTracker(e);
			}
			else
			{
				unapplicable.Remove(e);
			}
		}

		public bool IsAffected(T e)
		{
			return applicable.Contains(e);
		}


		public IEnumerable<T> AllAffected { get { return applicable; } }
	}
}
