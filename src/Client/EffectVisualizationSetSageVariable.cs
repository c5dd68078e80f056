using UnityEngine;
using SageInternal;

namespace Seltalia.Client
{
    /// <summary>
    /// Sets a float variable on a Sage controller when the skill reaches the chosen stage. The
    /// controller and variable are looked up once and cached.
    /// </summary>
    [AddComponentMenu("Effects/Visualization: Set Sage Variable")]
    class EffectVisualizationSetSageVariable : EffectStageHandler
    {
        public Shared.SkillEvent time = Shared.SkillEvent.Effect;

        public string variableName;
        public float value;
        // optional: if set, this controller will be used, otherwise we look for the first
        public string sageControllerName;

        SageController controller;
        SageFloatVariable variable;

        public override void OnEvent(Shared.SkillEvent ev)
        {
            if (ev == time)
            {
                // Ensure we have a sage controller
                if (this.controller == null)
                {
                    // Find the root of the effect
                    Transform rootTransform = this.transform.parent ?? this.transform;
                    // Climb past every transform that carries an EffectStageReceiver so the search
                    // covers the whole effect prefab, stopping at the scene root.
                    while(rootTransform.GetComponent<EffectStageReceiver>() != null && rootTransform.parent != null)
                    {
                        rootTransform = rootTransform.parent;
                    }

                    // search for a sage controller with the given name in the children of this prefab
                    if (!string.IsNullOrEmpty(this.sageControllerName))
                    {
                        // The pooled list is handed back on dispose, so the lookup allocates no
                        // new list each time.
                        using (var pooledControllers = Shared.ListPool<SageController>.GetDisposable())
                        {
                            var controllers = pooledControllers.Value;
                            rootTransform.GetComponentsInChildren<SageController>(controllers);
                            for (int i = 0; i < controllers.Count; i++)
                            {
                                // The first child whose GameObject name matches exactly wins;
                                // later matches are ignored.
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
                        // Falls back to any controller when no name is set or no child matched the
                        // name.
                        this.controller = rootTransform.GetComponentInChildren<SageController>();
                        if (this.controller == null)
                        {
                            // With no controller at all, nothing is cached, so the search runs
                            // again on the next matching event.
                            return;
                        }
                    }

                    // search the variable within the controller
                    this.variable = controller.LibraryRuntime.FindVariable(this.variableName) as SageFloatVariable;
                    if (this.variable == null)
                    {
                        // The controller stays cached while the variable is null, so this warning
                        // shows once and later events do nothing.
                        Warn("No float variable '" + this.variableName + "' configured in " + this + " in the SageController. Ignoring.");
                    }
                }

                // try to set the variable
                if (this.variable != null)
                {
                    this.variable.Value = this.value;
                }
            }
        }
    }
}
