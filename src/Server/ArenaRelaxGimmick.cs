/*
 * Answers whether any of the entity's workplaces is free for a given unit.
 */
using System.Collections.Generic;
using System.Linq;
using Seltalia.Shared;
using System;

namespace Seltalia.Server {

    public class ArenaRelaxGimmick : IComponent, IComponentSynch, IValidatableObject, IComponentCreationCallback
    {
        [NonSerialized]
        private List<Workplace> workplaces;
        public Entity Entity { get; private set; }

        public void OnEndCreate(bool isNewCreated)
        {
            // ToList copies the workplaces when creation ends, so HasSpace needs OnEndCreate to
            // have run first.
            workplaces = Entity.Cmp<Workstation>().Workplaces.ToList();
        }

        public bool HasSpace(Entity forEntity)
        {
            for (int i = 0; i < workplaces.Count; i++)
            {
                // A workplace already held by the asking unit also counts as free.
                if (workplaces[i].CurrentUnit == null || workplaces[i].CurrentUnit == forEntity)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
