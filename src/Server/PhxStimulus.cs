using System;
using Seltalia.Shared;

namespace Seltalia.Server
{
	/// <summary>
	/// Makes its entity perceivable by sensors. Its Sensor is the entity's body: sensors test it
	/// for overlap, and it is itself enabled as a sensor of the entity (e.g. for close combat).
	/// </summary>
	[EvilRequireComponent(typeof(Location))]
	public class PhxStimulus : IDisposable, IComponent, IComponentCreationCallback, IComponentPriorized, IValidatableObject
	{
		[Persist, NoAllowNull]
		public PhxSensor Sensor = new PhxCircleSensor();

		public Entity Entity { get; private set; }

		public ComponentCreationPriority ConstructionPriority
		{
			get { return ComponentCreationPriority.PhxStimulus; }
		}

		public void OnEndCreate(bool isNewCreated)
		{
			if (isNewCreated && Sensor != null)
			{
				Sensor.SetParent(this);
				Sensor.SetLocationComponent(Entity.Location);
				Sensor.SetEnabled();
			}
		}

		public void Dispose()
		{
			if (Sensor != null && Sensor.IsEnabled())
				Sensor.SetDisabled();
			foreach (PhxWorld world in World.CmpList<PhxWorld>())
				world.OnStimulusRemoved(this);
		}
	}
}
