/*
 * Buff part that removes a target from its buff when that target gains a configured resistance. It
 * listens to the resistance-changed event of the entity's BuffManager, adding the manager if it is
 * missing in both Apply and UnApply. Removed resistances and other categories are ignored.
 */
using System.Linq;
using UnityEngine;
using Seltalia.Shared;


namespace Seltalia.Server { 
/// <summary>
/// Removes all the targets from its buff when getting a resistance
/// </summary>
public class BuffRemoveTargetThatGetResistance : Buff.Part
{
    [Persist]
    BuffPartCategoriesEn resistance;

    ////////////////////////
    //IComponent interface//
    ////////////////////////
    public Entity Entity { get; private set; }

    public override void Apply(Entity e)
    {
        e.CmpOrAdd<BuffManager>().OnResistanceChanged.Register(OnResistanceChanged);
    }

    public override void UnApply(Entity e)
    {
        e.CmpOrAdd<BuffManager>().OnResistanceChanged.Unregister(OnResistanceChanged);

    }

    void OnResistanceChanged(BuffPartCategoriesEn resistance, bool added, Entity entity)
    {
        if (added && resistance == this.resistance)
        {
            entity.Log("Buff {0} got cancelled because I got the resistance {1}", Buff, resistance);
            // Removes the entity reported by the event, not this part's own Entity.
            Buff.RemoveTarget(entity);
        }
    }
}
}
