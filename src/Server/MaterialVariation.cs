/*
 * Once creation ends, the persisted scale is applied to the material variation first, and then the
 * persisted config is made active.
 */
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class MaterialVariation : IComponent, IComponentCreationCallback
    {
        [Persist]
        string config = string.Empty;
        [Persist]
        float scale = 1f;

        public Entity Entity { get; private set; }


        public void OnEndCreate(bool isNewCreated)
        {
            RMaterialVariations.Scale(this, scale);
            RMaterialVariations.SetActiveMaterialConfig(this, config);
        }

    }
}
