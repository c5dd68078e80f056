/*
 * Fires a script trigger when an entity's brain switches to the configured activity type, filtered
 * by owner, and passes that entity on. Activity changes for all entities come through one event on
 * the Brain type. The handler applies the owner filter first and then the activity match.
 */
using System.ComponentModel;
using Seltalia.Shared;

// ReSharper disable once CheckNamespace 
namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitChangedActivity : ScriptTrigger
    {
        // === Members ===

        [Persist, Constant] private ActivityTypeEn activityType;

        /// <summary>
        /// SinglePlayer disables the owner filter; any other value limits firing to entities with
        /// that owner.
        /// </summary>
        [Persist, Constant] private OwnerEn owner;
        
        // === Methods ===

        // --- Constructor ---

        public UnitChangedActivity()
        {
        }

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This is an event on the Brain type, so every entity's activity change arrives here.
            Brain.OnActivityChanged.Register(OnActivityChanged);
        }

        public override void DeInit()
        {
            Brain.OnActivityChanged.Unregister(OnActivityChanged);
            base.DeInit();
        }

        private void OnActivityChanged(Entity entity, ActivityInfo info)
        {
            // For example, with owner SinglePlayer, any entity whose new activity matches fires
            // the trigger.
            if (owner == OwnerEn.SinglePlayer || entity.Owner == owner)
            {
                // Only the type of the new activity is compared; other fields of the activity info
                // are ignored.
                if (info.ActivityType == activityType)
                {
                    // The entity whose activity changed becomes the triggering entity.
                    var entityVariable = new TriggeringEntity(entity);
                    DoTrigger(entityVariable);
                }
            }
        }
    }
}
