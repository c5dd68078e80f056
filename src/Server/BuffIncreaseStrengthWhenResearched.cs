/*
 * On fresh creation, scales the strength of the entity's Buff component once if the owner has
 * researched the configured item. Loaded entities, where isNewCreated is false, are skipped, so
 * the boost is not applied again on top of a stored value.
 */
using UnityEngine;
using Seltalia.Shared;
namespace Seltalia.Server
{
    public class BuffIncreaseStrengthWhenResearched : IComponent, IComponentCreationCallback, IComponentPriorized
    {
        [Persist]
        [EvilRequireComponent(typeof(ResearchItem))]
        EntityTemplate researchForImprovement;
        [Persist]
        float strengthImprovementPercent;

        ComponentCreationPriority IComponentPriorized.ConstructionPriority
        {
            get { return ComponentCreationPriority.BuffIncreaseStrengthWhenResearched; }
        }
      	public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            if (isNewCreated && strengthImprovementPercent != 0f &&
                RingMenuManager.IsResearched(Entity.Owner, researchForImprovement))
            {
                Buff buffCmp = Entity.Cmp<Buff>();
                if (buffCmp != null)
                {
                    // The multiplier is 1 + percent / 100; for example, 25 percent turns strength
                    // 8 into 8 * 1.25 = 10, and a negative percent lowers it.
                    buffCmp.Strength = buffCmp.Strength * (strengthImprovementPercent / 100f + 1);
                }
            }
        }
    }

}
