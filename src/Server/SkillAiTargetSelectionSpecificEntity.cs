/*
 * Targets whatever entity the named global script variable currently holds; a null value yields no
 * skill data through the base class.
 */
using Seltalia.Server.Scripting;
using Seltalia.Shared;

namespace Seltalia.Server
{
    public class SkillAiTargetSelectionSpecificEntity : SkillAiTargetSelectionBase
    {
        [Persist]
        [GlobalScriptVariable(Type = typeof(Entity))]
        public string variable;

        protected override Entity FindBestTarget(Combat combatTarget)
        {
            return World.Cmp<ScriptManager>().GetValue<Entity>(variable);
        }
    }
}
