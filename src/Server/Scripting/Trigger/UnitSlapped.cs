/*
 * Fires a script trigger when any entity gets slapped, filtered by owner, and passes the slapped
 * entity to the script. Slaps are reported through one event on the GettingSlapped type.
 */
using System.ComponentModel;

using Seltalia.Server;
using Seltalia.Shared;

namespace Seltalia.Server.Scripting.Trigger
{
    [Category("Unit")]
    public class UnitSlapped : ScriptTrigger
    {
        // === Members ===

        [Persist] private OwnerEn owner = OwnerEn.SinglePlayer;

        // === Methods ===

        // --- Constructor ---

        public UnitSlapped()
        {
        }
         
        // --- IScriptTrigger ---

        public override void Init(IScriptTriggerTarget parent)
        {
            base.Init(parent);
            // This is an event on the GettingSlapped type, so slaps on all entities arrive here.
            GettingSlapped.OnGettingSlapped.Register(OnUnitSlapped);
        }

        public override void DeInit()
        {
            GettingSlapped.OnGettingSlapped.Unregister(OnUnitSlapped);
            base.DeInit();
        }

        private void OnUnitSlapped(Entity unit)
        {
            // The default owner SinglePlayer lets every slapped entity through. Any other value
            // lets through only entities with that owner.
            if (owner == OwnerEn.SinglePlayer || owner == unit.Owner)
            {
                // The same entity fills both the triggering and the victim variables, so scripts
                // that read either one get the slapped unit.
                var triggeringEntity = new TriggeringEntity(unit);
                var victimEntity = new VictimEntity(unit);

                DoTrigger(triggeringEntity, victimEntity);                
            }
        }
    }
}
