/*
 * Condition that tests whether a door entity's state matches a constant state, or differs from it
 * when equal is false; no Door component means false.
 */
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;
using SeltaliaAsync;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Gimmick")]
    public class CompareDoorState : ScriptCondition
    {
        [PersistAttribute, NoAllowNull, EvilRequireComponent(typeof(Door))]
        EntityVariable door;

        [PersistAttribute, Constant]
        DoorStateEn state;

        [PersistAttribute, Constant]
        bool equal = true;

        public CompareDoorState () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            Door door = this.door.GetCmp<Door>(variableContainer);
            if(door == null) {
                return false;
            }
            // == binds tighter than ^, so with equal=true this is the match itself, and with
            // equal=false it is the negated match.
            return !this.equal ^ door.State == this.state;
        }
    }
}
