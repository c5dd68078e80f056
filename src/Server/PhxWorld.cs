using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// The sensor world of one region. Every step it tests each enabled sensor of the region
	/// against each stimulus standing in the region and collects the changes; the main loop then
	/// fires all left events before all entered events. A stimulus inside a sensor's shape enters
	/// once and leaves once.
	/// </summary>
	public class PhxWorld : IComponent, IComponentSaveCallback, IValidatableObject
	{
		[Persist, Hidden]
		private List<PhxSensor> sensors = new List<PhxSensor>();

		private List<PhxStimulus> stimuli = new List<PhxStimulus>();
		private List<Pair<PhxSensor, PhxStimulus>> entered = new List<Pair<PhxSensor, PhxStimulus>>();
		private List<Pair<PhxSensor, PhxStimulus>> left = new List<Pair<PhxSensor, PhxStimulus>>();
		/// <summary>
		/// After a load the sensors do not know who is inside; the first step learns it quietly.
		/// </summary>
		private bool silentStep;

		public Entity Entity { get; private set; }

		public void RegisterSensor(PhxSensor sensor, bool fireEvents)
		{
			LoggingBase<IComponent>.Assert(!sensors.Contains(sensor), "PhxSensor registered twice: {0}", sensor);
			sensors.Add(sensor);
			CollectStimuli();
			foreach (PhxStimulus stimulus in stimuli)
				sensor.CheckStimulus(stimulus, entered, left, fireEvents);
		}

		public void UnregisterSensor(PhxSensor sensor, bool fireEvents)
		{
			sensors.Remove(sensor);
			sensor.OnSensorRemoved(fireEvents ? left : null);
			entered.RemoveAll(p => p.First == sensor);
		}

		/// <summary>
		/// A sensor moved inside this region: test it at its new place right away.
		/// </summary>
		public void OnSensorMoved(PhxSensor sensor)
		{
			LoggingBase<IComponent>.Assert(sensors.Contains(sensor), "Moved PhxSensor is not registered in {0}: {1}", Entity, sensor);
			CollectStimuli();
			foreach (PhxStimulus stimulus in stimuli)
				sensor.CheckStimulus(stimulus, entered, left, true);
		}

		/// <summary>
		/// A destroyed stimulus leaves every sensor without an event; trackers learn it from the
		/// entity's OnBeforeDestroyed.
		/// </summary>
		public void OnStimulusRemoved(PhxStimulus stimulus)
		{
			foreach (PhxSensor sensor in sensors)
				sensor.OnStimulusRemoved(stimulus, null);
			entered.RemoveAll(p => p.Second == stimulus);
			left.RemoveAll(p => p.Second == stimulus);
		}

		public void SimulationStep()
		{
			CollectStimuli();
			HashSet<PhxStimulus> here = new HashSet<PhxStimulus>(stimuli);
			bool fireEvents = !silentStep;
			silentStep = false;
			foreach (PhxSensor sensor in sensors.ToArray())
			{
				if (!sensor.IsEnabled() || sensor.Parent == null)
					continue;
				foreach (PhxStimulus stimulus in stimuli)
					sensor.CheckStimulus(stimulus, entered, left, fireEvents);
				// Stimuli that went to another region have left this one's sensors.
				foreach (PhxStimulus stimulus in sensor.CurrentlyInside)
				{
					if (!here.Contains(stimulus))
						sensor.OnStimulusRemoved(stimulus, fireEvents ? left : null);
				}
			}
		}

		public void FireSensorLeftEvents()
		{
			Fire(left, false);
		}

		public void FireSensorEnteredEvents()
		{
			Fire(entered, true);
		}

		static void Fire(List<Pair<PhxSensor, PhxStimulus>> list, bool isEntered)
		{
			if (list.Count == 0)
				return;
			// Handlers may enable or move sensors, which adds to the list for the next round.
			var pending = list.ToArray();
			list.Clear();
			foreach (var pair in pending)
			{
				if (pair.First.Parent == null || !pair.First.Parent.IsValid() || !pair.Second.IsValid())
					continue;
				if (isEntered)
					pair.First.SensorEntered.Raise(pair.Second);
				else
					pair.First.SensorLeft.Raise(pair.Second);
			}
		}

		void CollectStimuli()
		{
			stimuli.Clear();
			Region region = Entity.Cmp<Region>();
			foreach (PhxStimulus stimulus in World.CmpList<PhxStimulus>())
			{
				Entity e = stimulus.Entity;
				if (!e.IsValid() || !e.IsInitialized(stimulus) || e.Location == null || stimulus.Sensor == null)
					continue;
				if (region == null || region.IsInRegion(e.Location.Position))
					stimuli.Add(stimulus);
			}
		}

		void IComponentSaveCallback.OnBeforeSave()
		{
			sensors.RemoveAll(s => s == null || s.Parent == null || !s.Parent.IsValid());
		}

		void IComponentSaveCallback.OnAfterSaveOrLoad(bool isAfterSave)
		{
			if (isAfterSave)
				return;
			foreach (PhxSensor sensor in sensors)
				sensor.OnAfterLoad();
			silentStep = true;
		}
	}
}
