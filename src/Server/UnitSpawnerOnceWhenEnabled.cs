/*
 * Spawns one batch through the sibling UnitSpawner whenever the component is switched on,
 * including once at creation if it starts enabled; switching it off only clears the flag.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class UnitSpawnerOnceWhenEnabled : UnitSpawnerTiming, IComponentCreationCallback
    {
        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated && Enabled)
            {
                SetSpawnerEnabled(Enabled);
            }
        }

        public override void SetSpawnerEnabled(bool state)
        {
            Enabled = state;
            // Enabling an already enabled spawner spawns again, because the previous state is not
            // checked.
            if (Enabled)
            {
                Entity.Cmp<UnitSpawner>().Spawn();
            }
        }
    }
}
