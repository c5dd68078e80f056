/*
 * Switches the entity's visual representation to index 1 when its Combat dies. The flag is
 * persisted, so the switch is applied again when the entity is created from saved state; the death
 * subscription is made only on first creation.
 */
using System;
using Seltalia.Shared;
using Random = System.Random;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(Combat))]
    public class SetVisualWhenDied : IComponent, IComponentCreationCallback
    {
        [Hidden]
        [Persist] private bool visualHasBeenSet;

        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated)
                Entity.Combat.Died.Register0(OnDied);
            if (visualHasBeenSet)
                RVisualRepresentationController.SetRepresentation(this, 1);
        }

        private void OnDied()
        {
            visualHasBeenSet = true;
            RVisualRepresentationController.SetRepresentation(this, 1);
        }
    }
}
