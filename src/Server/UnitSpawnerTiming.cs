/*
 * Base for the components that decide when a UnitSpawner fires, holding the persisted Enabled flag
 * that subclasses switch through SetSpawnerEnabled. DisableSpawnerWhenDied hooks the entity's
 * death and switches that timing component off.
 */
using Seltalia.Shared;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(UnitSpawner))]
    [Once]
    public abstract class UnitSpawnerTiming : Logging, IComponent, IValidatableObject
    {
        [PersistAttribute]
        protected bool Enabled;
        public abstract void SetSpawnerEnabled(bool state);

        public Entity Entity { get; private set; }
    }

    [EvilRequireComponent(typeof(UnitSpawner))]
    [EvilRequireComponent(typeof(Combat))]
    [Once]
    public class DisableSpawnerWhenDied : IComponent, IComponentCreationCallback, IValidatableObject
    {
        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Entity.Combat.Died.Register0(OnDied);
            }
        }

        void OnDied()
        {
            // Uses the entity's UnitSpawnerTiming component; for the constant-interval timing this
            // also removes its periodic timer.
            this.Entity.Cmp<UnitSpawnerTiming>().SetSpawnerEnabled(false);
        }
    }
}
