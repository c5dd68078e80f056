/*
 * Selector that targets whatever lies inside a sensor placed at the cast target, or at the cast
 * position when the target has no Location. The sensor's location is set while preparing. At
 * effect start the sensor is enabled and its contents are replayed; at end the tracked contents
 * are left, the sensor is disabled and detached, and a temporary Location made for a bare position
 * is destroyed. EffectiveSensor lets SkillTargetSensorImproveByResearch swap in a second sensor
 * chosen once per cast. With onlyToProvideVisualRadius set, the sensor only supplies visualRadius
 * and none of these steps run.
 */
using System.Collections.Generic;
using Seltalia.Shared;

namespace Seltalia.Server
{
  public class SkillTargetSensor : SkillEntitySelector, IComponentPriorized, ISkillHasLoca
  {

    ComponentCreationPriority IComponentPriorized.ConstructionPriority
    {
      get { return ComponentCreationPriority.SkillTargetSensor; }
    }

    static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
    {
      // Visual-only sensors produce no loca. Only a circle sensor with a positive radius yields an
      // area entry, carrying that radius.
      if (c.GetDefaultValue<bool>("OnlyToProvideVisualRadius")) yield break;

      var circleSensor = c.GetDefaultValue<PhxSensor>("Sensor") as PhxCircleSensor;
      if (circleSensor != null && circleSensor.Radius > 0)
      {
        yield return SkillLocaEffect.Get(SkillLocaPrio.Area, Loca.buff_area, circleSensor.Radius, BuffManipulator.Set, SkillLocaTypeEn.Nothing);
      }
    }

    [Constant, Synch]
    public float visualRadius
    {
      get
      {
        Assert(sensor != null, "SkillEntitySelector.sensor is null, can this happen?");
        // Falls back to 1 when no sensor is configured.
        return sensor == null ? 1f : sensor.VisualRadius;
      }
    }

    [Persist]
    protected PhxSensor sensor;

    /// <summary>
    /// Placement, enabling, the replay and the end steps all go through this property, so
    /// overriding it switches the sensor for those steps of the cast.
    /// </summary>
    protected virtual PhxSensor EffectiveSensor
    {
      get { return sensor; }
    }

    /// <summary>
    /// Location entity created when the cast has no target Location; destroyed in OnEnd.
    /// </summary>
    [Hidden, Persist]
    private Location tempTargetLocation;

    [Hidden, Persist, Constant]
    bool onlyToProvideVisualRadius;

    public override void OnMasterInitialized()
    {
      Assert(sensor != null, "Please configure an sensor for Skill {0}", Entity);

      if (onlyToProvideVisualRadius)
        return;

      // Parenting and handler registration happen once per master, not once per cast.
      sensor.SetParent(this);
      sensor.SensorEntered.Register(OnSensorEntered);
      sensor.SensorLeft.Register(OnSensorLeft);
    }

    public override void OnStartPreparing()
    {
      if (onlyToProvideVisualRadius)
        return;

      // The temporary location below is placed at Skill.Data.Position, which is asserted to be
      // non-zero.
      Assert(Skill.Data.Position != Pos.Zero, "Cannot have a target sensor at 0,0");

      var targetLoc = Skill.Data.Target == null ? null : Skill.Data.Target.Location;
      if (targetLoc == null)
      {
        // Position is assigned between BeginCreate and EndCreate, so the Location is placed before
        // creation completes.
        var tempLocEntity = World.BeginCreate(typeof (Location));
        targetLoc = tempTargetLocation = tempLocEntity.Location;
        targetLoc.Position = Skill.Data.Position;
        World.EndCreate(tempLocEntity);
      }

      EffectiveSensor.SetLocationComponent(targetLoc);
    }

    public override void OnStartEffect()
    {
      if (onlyToProvideVisualRadius)
        return;

      // Enabling without events and then replaying CurrentlyInside enters each entity already
      // inside once.
      EffectiveSensor.SetEnabledNoEvents();

      foreach (var stimulus in EffectiveSensor.CurrentlyInside)
      {
        OnSensorEntered(stimulus);
      }
    }

    public override void OnEnd()
    {
      if (onlyToProvideVisualRadius)
        return;

      foreach (var stimulus in EffectiveSensor.CurrentlyInside)
      {
        // Only entities the skill still tracks are left, so untracked stimuli get no OnTargetLeft
        // call.
        if(Skill.affectedEntities.Contains(stimulus.Entity)
          || Skill.possibleAffected.Contains(stimulus.Entity))
          OnSensorLeft(stimulus);
      }

      base.OnEnd();

      EffectiveSensor.SetDisabled();
      EffectiveSensor.SetLocationComponent(null);

      // The temporary Location is destroyed only when IsValid holds for it.
      if (tempTargetLocation.IsValid())
      {
        World.Destroy(tempTargetLocation);
      }
    }

    protected void OnSensorLeft(PhxStimulus stimulus)
    {
      Skill.OnTargetLeft(stimulus.Entity);
    }

    protected void OnSensorEntered(PhxStimulus stimulus)
    {
      Skill.OnTargetEnter(stimulus.Entity);
    }
  }

  /// <summary>
  /// Variant that uses improvedSensor instead of the base sensor for the whole cast when the
  /// caster's owner has researched researchForImprovement at preparation.
  /// </summary>
  public class SkillTargetSensorImproveByResearch : SkillTargetSensor, ISkillHasLoca
  {
    [Persist, EvilRequireComponent(typeof (ResearchItem))]
    private EntityTemplate researchForImprovement;

    [Persist, EditorRadius("1,1,0.5", Property = "Radius")]
    private PhxSensor improvedSensor;

    [Persist, Hidden]
    private bool wasResearchedAtStartOfSkill;

    static IEnumerable<SkillLocaEffect> GetLoca(IComponentTemplate c)
    {
      var tmpl = c.GetDefaultValue<EntityTemplate>("ResearchForImprovement");
      if (tmpl != null)
      {
        yield return SkillLocaEffect.GetImprovedResearch(tmpl.Name);
      }
    }

    public override void OnMasterInitialized()
    {
      base.OnMasterInitialized();

      // The improved sensor gets the same parent and handlers as the base one, so either sensor
      // can feed targets.
      improvedSensor.SetParent(this);
      improvedSensor.SensorEntered.Register(OnSensorEntered);
      improvedSensor.SensorLeft.Register(OnSensorLeft);
    }

    public override void OnStartPreparing()
    {
      // Sampled before base.OnStartPreparing places EffectiveSensor, so the choice stays fixed for
      // this cast even if the research completes mid-cast.
      wasResearchedAtStartOfSkill = RingMenuManager.IsResearched(Skill.Master.Owner, researchForImprovement);
      base.OnStartPreparing();
    }

    protected override PhxSensor EffectiveSensor
    {
      get { return wasResearchedAtStartOfSkill ? improvedSensor : base.EffectiveSensor; }
    }
  }
}
