/*
 * Condition that is true when the owner has at least one ResurrectWhenKilled component whose
 * Running flag is set; having none gives false.
 */
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;

namespace Seltalia.Server.Scripting.Condition
{
    #pragma warning disable 169
    [Category("Unit")]
    public class HasRevivableUnit : ScriptCondition
    {
        [PersistAttribute]
        OwnerEn owner;

        public HasRevivableUnit () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            return World.CmpList<ResurrectWhenKilled>(owner).Any(r => r.Running);
        }
    }
    #pragma warning restore
}
