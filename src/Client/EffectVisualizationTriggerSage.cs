using UnityEngine;
using SageInternal;

namespace Seltalia.Client
{
    /// <summary>
    /// Fires a Sage trigger on the target's controller at the chosen stage. Unlike the variable
    /// setter, the search starts at the skill target, not at the effect root.
    /// </summary>
    [AddComponentMenu("Effects/Visualization: Trigger Sage")]
    class EffectVisualizationTriggerSage : EffectStageHandler
    {
        public Shared.SkillEvent time = Shared.SkillEvent.Effect;

        public string triggerName;
        public AnimationCastEffectTargetEn target = AnimationCastEffectTargetEn.Caster;
        // optional: if set, this controller will be used, otherwise we look for the first
        public string sageControllerName;

        SageController controller;
        SageTriggerVariable trigger;

        public override void OnEvent(Shared.SkillEvent ev)
        {
            if (ev == time)
            {
                // Ensure we have a sage controller
                if (this.controller == null)
                {
                    GameObject anim = esr.FindTarget(this.target);
                    // A missing target leaves the controller null, so the search runs again on the
                    // next event.
                    var rootTransform = anim == null ? null : anim.transform;

                    if (rootTransform != null)
                    {
                        // search for a sage controller with the given name in the children of the target
                        if (!string.IsNullOrEmpty(this.sageControllerName))
                        {
                            using (var pooledControllers = Shared.ListPool<SageController>.GetDisposable())
                            {
                                var controllers = pooledControllers.Value;
                                rootTransform.GetComponentsInChildren<SageController>(controllers);
                                for (int i = 0; i < controllers.Count; i++)
                                {
                                    // Exact name match; the first hit wins.
                                    if (controllers[i].name == this.sageControllerName)
                                    {
                                        this.controller = controllers[i];
                                        break;
                                    }
                                }
                            }
                        }

                        // if no sage controller was found with a specific name, try to find an arbitrary one
                        if (this.controller == null)
                        {
                            this.controller = rootTransform.GetComponentInChildren<SageController>();
                            if (this.controller == null)
                            {
                                // Nothing is cached here, so later events retry the search.
                                return;
                            }
                        }

                        // search new trigger within the controller
                        this.trigger = controller.LibraryRuntime.FindVariable(this.triggerName) as SageTriggerVariable;
                        if (this.trigger == null)
                        {
                            // The controller stays cached with a null trigger, so this warns once
                            // and later events are silent.
                            Warn("No trigger '" +this.triggerName+"' configured in "+ this + " in the SageController. Ignoring the trigger");
                        }
                    }
                }

                if (this.trigger != null)
                {
                    // Set is called on every matching event once the trigger was found.
                    this.trigger.Set();
                }
            }
        }
    }
}
