/*
 * Condition that checks an entity's owner against a set owner, or for a mismatch when equal is
 * false; a null entity is false under both settings because of the short-circuit &&.
 */
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Common")]
    public class CompareOwner : ScriptCondition
    {
        [NoAllowNull, PersistAttribute]
        EntityVariable entity;

        [PersistAttribute]
        OwnerEn owner;

        [PersistAttribute]
        bool equal = true;

        public CompareOwner () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            Entity entity = this.entity.GetValue(variableContainer);
            return entity != null && (!this.equal ^ entity.Owner == this.owner);
        }
    }
}
