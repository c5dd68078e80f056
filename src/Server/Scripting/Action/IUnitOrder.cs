/*
 * Order that a script applies to one entity within its parent activity.
 */
using UnityEngine;

namespace Seltalia.Server.Scripting.Action{
    public interface IUnitOrder
    {
        void Perform(Entity entity, ScriptActivity parent);
    }
}
