/*
 * Selector driven by a sensor anchored on the master's own Location. Sensor enter and leave events
 * add and remove targets while the effect runs.
 */
namespace Seltalia.Server
{
  public class SkillSensorFromSelfTowardsTarget : SkillEntitySelector
  {
    [Persist]
    private PhxSensor sensor;

    public override void OnMasterInitialized()
    {
      base.OnMasterInitialized();

      sensor.SetParent(this);
      sensor.SensorEntered.Register(OnSensorEntered);
      sensor.SensorLeft.Register(OnSensorLeft);
    }

    public override void OnStartPreparing()
    {
      sensor.SetLocationComponent(Skill.Master.Location);
    }

    public override void OnStartEffect()
    {
      // Enabling without events and then replaying CurrentlyInside enters each entity already
      // inside once.
      sensor.SetEnabledNoEvents();

      foreach (var stimulus in sensor.CurrentlyInside)
      {
        OnSensorEntered(stimulus);
      }
    }

    public override void OnEnd()
    {
      // Every entity still inside is left before base.OnEnd. The sensor is then disabled and
      // detached from the master.
      foreach (var stimulus in sensor.CurrentlyInside)
      {
        OnSensorLeft(stimulus);
      }

      base.OnEnd();

      sensor.SetDisabled();
      sensor.SetLocationComponent(null);
    }

    private void OnSensorLeft(PhxStimulus stimulus)
    {
      Skill.OnTargetLeft(stimulus.Entity);
    }

    private void OnSensorEntered(PhxStimulus stimulus)
    {
      Skill.OnTargetEnter(stimulus.Entity);
    }
  }
}
