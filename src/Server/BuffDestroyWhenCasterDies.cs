using UnityEngine;
using Seltalia.Shared;
using SeltaliaAsync.Evil;

namespace Seltalia.Server
{
    [EvilRequireComponent(typeof(Buff))]
    public class BuffDestroyWhenCasterDies : IComponent, IComponentCreationCallbackLate
    {
        public Entity Entity { get; private set; }

        /// <summary>
        /// This runs in the late creation callback, so Caster is already set. The caster's death
        /// destroys the buff; a caster without combat never triggers it.
        /// </summary>
        public void OnEndCreateLate(bool isNewCreated)
        {
            if (isNewCreated)
            {
                Buff b = Entity.Cmp<Buff>();
                if (b != null && b.Caster.IsValid() && b.Caster.Combat != null)
                {
                    b.Caster.Combat.Died.Register0(OnCasterDied);
                }
            }
        }

        private void OnCasterDied()
        {
            World.Destroy(this);
        }
    }
}
