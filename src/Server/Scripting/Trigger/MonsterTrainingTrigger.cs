/*
 * Fires a script trigger when an entity's monster training changes to the configured state, and
 * passes that entity on. Every training change comes through one event on the MonsterTraining
 * type, and the handler keeps only those that match trainingState.
 */
using System.ComponentModel;

using SeltaliaAsync.Evil;

using Seltalia.Server;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class MonsterTrainingTrigger : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant] private MonsterTraining.TrainingStateType trainingState;

        // === Methods ===

        // --- Constructor ---

        public MonsterTrainingTrigger()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This is an event on the MonsterTraining type, so changes for all entities reach this
            // handler.
            MonsterTraining.TrainingChanged.Register(TrainingChanged);
        }

        public override void DeInit()
        {
            MonsterTraining.TrainingChanged.Unregister(TrainingChanged);
            base.DeInit();
        }

        private void TrainingChanged(Entity entity, MonsterTraining.TrainingStateType trainingStateType)
        {           
            // Only exact matches fire. If trainingState is set to one state, a change to any other
            // state is ignored.
            if (trainingState == trainingStateType)
            {
                // The entity whose training changed becomes the triggering entity.
                var entityVariable = new TriggeringEntity(entity);
                DoTrigger(entityVariable);
            }
        }
    }
}
