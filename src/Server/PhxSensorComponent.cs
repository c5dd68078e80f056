/*
 * Sensors that track which stimuli overlap them and report enter and leave transitions to a
 * per-region PhxWorld. The component wires its sensor up on new creation in the order SetParent,
 * SetLocationComponent, SetEnabled. The sensor's assertions require that order, because enabling
 * needs a parent and finds its world through the location's region. While enabled, a movable
 * sensor follows location changes and re-registers with a new region's world when it crosses
 * regions. The world drives CheckStimulus and the removal methods, while the sensor keeps the set
 * of stimuli currently inside.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;


namespace Seltalia.Server
{
	public class PhxSensorComponent : System.IDisposable, IComponent, IComponentCreationCallback, IValidatableObject
	{
		[ExpectedSceneChanged, Persist, EditorRadius("1,1,0", Label = "Trigger Radius", Property = "Radius")]
		public PhxSensor Sensor;

		public Entity Entity { get; private set; }

		public void OnEndCreate(bool isNewCreated)
		{
			// Wiring runs only for new creations; SetParent asserts that no parent is set yet, so
			// it cannot be applied twice.
			if (isNewCreated && Sensor != null)
			{
				Sensor.SetParent(this);
				Sensor.SetLocationComponent(Entity.Location);
				Sensor.SetEnabled();
			}
		}

		public void Dispose()
		{
			if (Sensor != null)
			{
				Sensor.SetDisabled();
			}
		}
	}

	[NoCompletePropertyInherit]
	public abstract class PhxSensor : IValidatableObject
	{
		/// <summary>
		/// Stimuli currently overlapping; the results of HashSet Add and Remove make each enter or
		/// leave report happen once per transition.
		/// </summary>
		protected HashSet<PhxStimulus> registeredStimuli = new HashSet<PhxStimulus>();

		[Persist, Hidden, Description("Used to label the sensor in SceneView")]
		private string debugName;

		[Persist, AllowNull, Hidden]
		private IComponent parent;

		[Hidden, Persist, AllowNull]
		protected Location location;

		[Persist, Hidden]
		private bool enabled;


		protected PhxSensor()
		{
		}

		public abstract Pos CenterInside { get; }
		public abstract float VisualRadius { get; }
		public abstract bool Contains(Pos center, float radius);
		public abstract EvilBounds Bounds { get; }


		////////////////////////////////////////////////////////////
		///           Accessors


		public IComponent Parent
		{
			get { return parent; }
			private set { parent = value; }
		}

		public PosHead Location
		{
			get { return location.location; }
		}

		public Pos Position
		{
			get { return location.Position; }
		}


		protected virtual PhxWorld GetPhxWorld()
		{
			if (location == null)
				return null;
			Region r = Region.GetRegion(location.Position);
			return r == null ? null : r.PhxWorld;
		}

		////////////////////////////////////////////////////////////
		///           Methods


		public virtual void SetParent(IComponent parent)
		{
			LoggingBase<IComponent>.Assert(parent != null, "parent may not be null.");
			LoggingBase<IComponent>.Assert(Parent == null, "PhxSensor already initialized - Parent: [{0}].{1} (new: [{2}].{3})", Parent == null ? null : Parent.Entity, Parent, parent == null ? null : parent.Entity, parent);
			Parent = parent;
		}

		public virtual void SetLocationComponent(Location location)
		{
			LoggingBase<IComponent>.Assert(!enabled, "Calling SetLocationComponent() on an enabled PhxSensor is not supported at the moment (do you need that?): {0}", this);
			this.location = location;
		}

		public bool IsEnabled()
		{
			return enabled;
		}

// Turns stimuli detection on and fires events
		public virtual void SetEnabled()
		{
			_SetEnabledIntern(true);
		}

// Turns stimuli detection on but does not fire events
		public virtual void SetEnabledNoEvents()
		{
			_SetEnabledIntern(false);
		}

		private void _SetEnabledIntern(bool fireEvents)
		{
			PhxWorld world = GetPhxWorld();
			// The assertions report misuse, but the following if repeats the checks so an invalid
			// call changes nothing.
			LoggingBase<IComponent>.Assert(Parent, !enabled, "PhxSensor already enabled: {0}", this);
			LoggingBase<IComponent>.Assert(Parent != null, "You have to call PhxSensor.SetParent() before you can enable/disable it: {0}", this);
			LoggingBase<IComponent>.Assert(world != null, "Cannot determine our PhxWorld - You have to call PhxSensor.SetLocation() before you can enable/disable it (unless it's a PhxTileAreaSensor): {0}", this);
			if (Parent != null && !enabled && world != null)
			{
				enabled = true;
				world.RegisterSensor(this, fireEvents);
				if (location != null && !location.CanNotMove)
				{
					// The subscription is non-serialized, so it must be restored after loading;
					// OnAfterLoad does that for enabled movable sensors.
					location.OnLocationChanged.Register1_NonSerialized(OnLocationChangedNonSerialized);
				}
			}
		}

		public void OnAfterLoad()
		{
			if (location != null && !location.CanNotMove && enabled)
			{
				location.OnLocationChanged.Register1_NonSerialized(OnLocationChangedNonSerialized);
			}
		}

		public virtual void SetDisabled()
		{
			PhxWorld world = GetPhxWorld();
			LoggingBase<IComponent>.Assert(Parent != null, "You have to call PhxSensor.Init() before you can enable/disable it.");
			LoggingBase<IComponent>.Assert(Parent, world != null, "Cannot determine our PhxWorld - You have to call PhxSensor.SetLocation() before you can enable/disable it (unless it's a PhxTileAreaSensor): {0}", this);
			if (Parent != null && enabled && world != null)
			{
				enabled = false;
				// The unsubscribe mirrors the subscribe condition in _SetEnabledIntern, so it
				// removes only a handler that was registered.
				if (location != null && !location.CanNotMove)
				{
					location.OnLocationChanged.Unregister(OnLocationChangedNonSerialized);
				}
				world.UnregisterSensor(this, false);
			}
		}

		private void OnLocationChanged(PosHead oldLocation)
		{
		}

		private void OnLocationChangedNonSerialized(PosHead oldLocation)
		{
			LoggingBase<IComponent>.Assert(Parent, enabled, "PhxSensor.OnLocationChanged() called on a disabled sensor - this should never happen");
			LoggingBase<IComponent>.Assert(Parent, !(this is PhxTileAreaSensor), "PhxSensor.OnLocationChanged() called on a PhxTileAreaSensor - this should never happen");
			Region oldRegion = Region.GetRegion(oldLocation.Position);
			Region newRegion = Region.GetRegion(location.Position);
			LoggingBase<IComponent>.Assert(oldRegion != null && newRegion != null, "This PhxSensor doesn't belong to a region: {0}, old/new location: {1}; {2}", Parent.Entity, oldLocation, location.Position);
			// Within one region the world just updates the sensor; crossing regions moves its
			// registration, passing true in both calls.
			if (oldRegion == newRegion)
			{
				if (newRegion != null)
					newRegion.PhxWorld.OnSensorMoved(this);
			}
			else
			{
				if (oldRegion != null)
					oldRegion.PhxWorld.UnregisterSensor(this, true);
				if (newRegion != null)
					newRegion.PhxWorld.RegisterSensor(this, true);
			}
		}

		public bool IsEmpty()
		{
			return registeredStimuli.Count == 0;
		}

		public IEnumerable<PhxStimulus> CurrentlyInside
		{
			// Returns a snapshot of the valid stimuli, so callers may iterate while the set
			// changes.
			get { return registeredStimuli.Where(Utils.IsValid).ToArray(); }
		}


		public delegate void SensorEnteredFn(PhxStimulus stimulus);
		public delegate void SensorLeftFn(PhxStimulus stimulus);

		public EventRegistrar<SensorEnteredFn, PhxStimulus> SensorEntered
		{
			get
			{
				LoggingBase<IComponent>.Assert(Parent != null, "You have to call PhxSensor.Init() before you can register any event....");
				// A new registrar is built on every access, keyed by the event name string.
				return new EventRegistrar<SensorEnteredFn, PhxStimulus>(this, "SensorEntered");
			}
		}

		public EventRegistrar<SensorLeftFn, PhxStimulus> SensorLeft
		{
			get
			{
				LoggingBase<IComponent>.Assert(Parent != null, "You have to call PhxSensor.Init() before you can register any event....");
				return new EventRegistrar<SensorLeftFn, PhxStimulus>(this, "SensorLeft");
			}
		}

		public virtual bool Contains(PhxSensor sensor)
		{
			// Circle sensors are tested with their radius; any other sensor counts as a point at
			// its position.
			PhxCircleSensor circle = sensor as PhxCircleSensor;
			if (circle != null)
				return Contains(circle.Position, circle.Radius);
			return Contains(sensor.Position, 0);
		}

		public virtual bool Contains(PhxStimulus stimulus)
		{
			// Containment of a stimulus is decided against the stimulus's own sensor shape.
			return Contains(stimulus.Sensor);
		}

		public void OnSensorRemoved(List<Pair<PhxSensor, PhxStimulus>> left)
		{
			if (left != null)
			{
				// When a list is given, every stimulus still inside is reported as left before the
				// set is cleared.
				foreach (PhxStimulus s in registeredStimuli)
					left.Add(this, s);
			}
			registeredStimuli.Clear();
		}

		public void OnStimulusRemoved(PhxStimulus stimulus, List<Pair<PhxSensor, PhxStimulus>> left)
		{
			// Only a stimulus that was registered produces a leave entry.
			if (registeredStimuli.Remove(stimulus))
			{
				if (left != null)
				{
					left.Add(this, stimulus);
				}
			}
		}

		public void CheckStimulus(PhxStimulus stimulus, List<Pair<PhxSensor, PhxStimulus>> entered, List<Pair<PhxSensor, PhxStimulus>> left, bool fireEvents)
		{
			// can't stimulate myself
			if (Parent.Entity == stimulus.Entity)
				return;


			if (Contains(stimulus))
			{
				if (registeredStimuli.Add(stimulus))
				{
					// With fireEvents false the set is still updated, but neither transition is
					// reported.
					if (fireEvents)
					{
						entered.Add(this, stimulus);
					}
				}
			}
			else if (registeredStimuli.Remove(stimulus))
			{
				if (fireEvents)
				{
					left.Add(this, stimulus);
				}
			}
		}

		public override string ToString()
		{
			return "PhxSensor [" + (Parent == null ? null : Parent.Entity) + "]." + Parent + " (" + registeredStimuli.Count + " inside)";
		}
	}

	public class PhxCircleSensor : PhxSensor
	{
		[AllowSceneViewOnlyTemplate, Persist] private Pos offset;

		[Constant, Persist] private float radius = 1.5f;

		public PhxCircleSensor()
		{
		}

		public PhxCircleSensor(float radius)
		{
			this.radius = radius;
		}

		public float Radius
		{
			get { return radius; }
		}

		public override float VisualRadius
		{
			get { return radius; }
		}

		public override bool Contains(Pos center, float radius)
		{
			// Two circles overlap when the distance between centres is at most the sum of the
			// radii; with this radius 1.5 and another of 1, centres up to 2.5 apart count.
			return (Location * offset).InRange(center, radius + this.radius);
		}

		public override bool Contains(PhxSensor sensor)
		{
			PhxCircleSensor circle = sensor as PhxCircleSensor;
			if (circle != null)
				return Contains(circle.Location * circle.offset, circle.Radius);
			// Non-circle sensors decide overlap themselves, so the test is delegated to them with
			// this sensor as the argument.
			return sensor.Contains(this);
		}

		public override EvilBounds Bounds
		{
			// Square bounds of side twice the radius around the offset location; radius 1.5 gives
			// a 3 by 3 box.
			get { return new EvilBounds(Location * offset, new Pos(radius * 2, radius * 2)); }
		}

		public override Pos CenterInside
		{
			get { return Position + offset; }
		}
	}

	[Hidden, System.Obsolete("Use FilterSensor")]
	public class EnemyFowSensor : PhxCircleSensor
	{
		public EnemyFowSensor()
		{
		}

		public override bool Contains(PhxStimulus stimulus)
		{
			// Overlap is required first, and then the stimulus entity must have a Combat and be an
			// enemy of the parent's entity.
			if (!base.Contains(stimulus))
				return false;
			if (stimulus.Entity.Combat == null || !Combat.AreEnemies(Parent.Entity, stimulus.Entity))
				return false;
			return true;
		}
	}

	[Hidden, System.Obsolete("Use FilterSensor")]
	public class EnemyCircleSensor : PhxCircleSensor
	{
		public EnemyCircleSensor()
		{
		}

		public override bool Contains(PhxStimulus stimulus)
		{
			// Same enemy filter as EnemyFowSensor: overlap, a non-null Combat and hostility to the
			// parent's entity.
			if (!base.Contains(stimulus))
				return false;
			if (stimulus.Entity.Combat == null || !Combat.AreEnemies(Parent.Entity, stimulus.Entity))
				return false;
			return true;
		}
	}
}
