/*
 * Runs a script container's action list over successive brain ticks, keeping its position,
 * per-action state and its own variable container in persisted fields. Init binds the container;
 * OnEndCreate then registers prioritised scripts with the ScriptManager. Perform waits one frame
 * on its first call and may wait once for the ContinueActions event. It then executes actions in
 * order through NextBrainInstruction, returning whenever an action yields a brain instruction.
 * Once the list is exhausted, the entity is destroyed, and Dispose raises ScriptActivityFinished
 * and notifies the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seltalia.Server.Scripting.Action;
using Seltalia.Server.Scripting;
using Seltalia.Shared;
using Seltalia;

namespace Seltalia.Server.Scripting {
    public delegate void ContinueActionsDelegate();

    /// <summary>
    /// Activity with all the runtime stuff a waypoint can do
    /// </summary>
    public class ScriptActivity : Activity, Seltalia.Shared.IActivityPerform, IActivityPriorized, IBrainStartActivity {

        #region Members

        [PersistAttribute]
        ScriptContainer parent; // script this class gets it's action from - ONLY execute it - no change!
        public ScriptContainer Parent {
            get {
                return this.parent;
            }
        }

        [PersistAttribute]
        ScriptVariableContainer variableContainer;
        public ScriptVariableContainer VariableContainer {
            get {
                return this.variableContainer;
            }
        }

        [PersistAttribute]
        public bool IsMute;

        [PersistAttribute]
        public bool WaitForScriptManager;

        [PersistAttribute]
        public List<ScriptAction> preActions = new List<ScriptAction>();

        [PersistAttribute]
        ScriptAction lastStartedAction = null;
        public ScriptAction LastStartedAction {
            get {
                return this.lastStartedAction;
            }
        }
        #endregion

        #region Events

        public EventRegistrar ContinueActions {
            get {
                return new EventRegistrar(this, "ContinueActions");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null validation result counts as valid; only an explicit false fails.
        /// </summary>
        public bool IsValid() {
            bool? valid = ValidateObjectExtension.ServerValidater(this);
            return valid == null || valid == true;
        }

        /// <summary>
        /// Actions done directly after making a new script activity
        /// </summary>
        public void Init(ScriptContainer parent) {
            this.parent = parent;
            this.variableContainer = new ScriptVariableContainer(parent.VariableContainer);
            ScriptDebugger.ActivityInit(this);
        }

        public override void OnEndCreate(bool isNewCreated) {
            base.OnEndCreate(isNewCreated);
            // Only newly created activities register. This line dereferences parent, so Init must
            // have run before creation ends.
            if (isNewCreated && this.parent.Priority != ScriptContainer.ScriptPriority.None) {
                World.Cmp<ScriptManager>().AddPriorityScript(this);
            }
        }

        /// <summary>
        /// All needed stuff for deleting activity
        /// </summary>
        public override void Dispose() {
            // The finish notifications go out before base.Dispose, while the activity is still
            // intact.
            ScriptDebugger.ActivityOnPop(this);
            this.ScriptActivityFinished.Raise();
            this.Parent.OnScriptActivityFinished(this);
            base.Dispose();
        }

        #endregion

        #region Brain processing

        [PersistAttribute, Hidden]
        bool waitedFirstFrame;
        [PersistAttribute, Hidden]
        int index; // the next action to be executed
        [Hidden, PersistAttribute]
        bool alreadyWaitedForScriptManager = false;
        /// <summary>
        /// Scratch state owned by the current multi-instruction action; it is passed by ref on each
        /// call and cleared whenever the index advances.
        /// </summary>
        [PersistAttribute, Hidden]
        object multiActionData;

        /// <summary>
        /// Brain processing function - triggers the next action in the list
        /// </summary>
        /// <returns>Next BrainInstruction</returns>
        public BrainInstruction Perform() {

            // The first call only waits, so no action runs on the tick the activity starts.
            if (this.waitedFirstFrame == false)
            {
                this.waitedFirstFrame = true;
                return Wait();
            }
            // A one-time wait: the flag is set before suspending, so once ContinueActions fires,
            // the next call goes straight to the actions.
            if (this.WaitForScriptManager && !this.alreadyWaitedForScriptManager)
            {
                alreadyWaitedForScriptManager = true;
                LoggingBase<IComponent>.ScriptInfo(this, "WaitForScriptManager");
                return WaitEvent(this.ContinueActions);
            }
            // Set even when no wait was requested, so turning WaitForScriptManager on later cannot
            // pause a script that is already running.
            this.alreadyWaitedForScriptManager = true;

            // Without a container or an action array, the activity destroys its own entity and
            // stops.
            if(this.Parent == null || this.Parent.Actions == null) {
                if(this.Parent == null)
                    this.Log("Missing Parent or Parent.Actions in ScriptActivity!");
                else
                    LoggingBase<IComponent>.Warn(this, "Script {0} has no actions", this.Parent);
                World.Destroy(this.Entity);
                return Stop();
            }

            while(this.index < this.Parent.Actions.Length) {
                // ScriptActionStarted and ScriptActionFinished on the container are only raised,
                // never lowered, so they record the furthest index reached.
                if(this.Parent.ScriptActionStarted < this.index) {
                    this.Parent.ScriptActionStarted = this.index; // startet ausgetrommelt
                }
                ScriptAction action = this.Parent.Actions[this.index];
                bool advanceToNextAction = true;
                BrainInstruction brainInstruction = this.NextBrainInstruction(action, out advanceToNextAction, ref this.multiActionData);

                // The index advances before the instruction is returned, so the next Perform
                // resumes at the following action. A multi-instruction action that is not done
                // keeps both its index and its data.
                if(advanceToNextAction) {
                    if(this.Parent.ScriptActionFinished < this.index) {
                        this.Parent.ScriptActionFinished = this.index; // finished ausgetrommelt
                    }
                    this.index++;
                    this.multiActionData = null;
                }
                // Immediate actions return null and the loop continues, so several can run in one
                // tick. For actions [immediate A, single B, immediate C]: tick 1 waits, tick 2
                // runs A and B and returns B's instruction, and tick 3 runs C and destroys the
                // entity.
                if(brainInstruction != null) {
                    return brainInstruction;
                }
                // A null instruction without advancing would repeat the same action forever, so
                // the loop is abandoned and the script ends.
                if(!advanceToNextAction) {
                    Fail(this, "null-instructions should always advance the script. Tell Dana.");
                    break;
                }
            }
            // script is finished
            World.Destroy(this.Entity);
            return Stop();
        }

        public BrainInstruction NextBrainInstruction(ScriptAction action, out bool advanceToNextAction, ref object multiActionData) {
            try {
                ScriptDebugger.ActionPerform(action, this);
                this.lastStartedAction = action;
                if(action is ScriptActionImmediate) {
                    advanceToNextAction = true;
                    ((ScriptActionImmediate)action).Perform(this);
                    return null;
                    
                }

                if(action is ScriptActionSingleInstruction) {
                    advanceToNextAction = true;
                    return ((ScriptActionSingleInstruction)action).Perform(this);
                }
                if(action is ScriptActionMultiInstructions) {
                    BrainInstruction instruction = ((ScriptActionMultiInstructions)action).Perform(this, ref multiActionData);
                    // A multi-instruction action is done once it returns null; until then it is
                    // called again with its saved data.
                    advanceToNextAction = instruction == null;
                    return instruction;
                }
                Fail(this, "Unknown ScriptAction type {0}", action.GetType().Name);
                advanceToNextAction = true;
            }
            catch(Exception ex) {
                // The exception is annotated with the action type and the activity context, then
                // logged, and the action is skipped so the script carries on.
                Utils.ModifyMessage(ex, action != null ? "[ScriptAction " + action.GetType().Name + "]" : null, LogServer.GetContextString(this));
                LoggingBase<IComponent>.Error(ex);
                advanceToNextAction = true;
                // move on but something went bad while doing this 
            }
            return null;
        }

        public EventRegistrar ScriptActivityFinished {
            get {
                return new EventRegistrar(this, "ScriptActivityFinished");
            }
        }

        public int ActivityPriority {
            get {
                return 0;
            }
        }

        #endregion
    }
}
