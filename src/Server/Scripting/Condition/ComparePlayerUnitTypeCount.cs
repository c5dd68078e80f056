/*
 * Condition that counts an owner's UnitType components matching a type string and compares that
 * count with an integer variable. Each component whose HasType accepts the string adds one. The
 * variable is read only inside the chosen operator case. For example, 3 matches with greaterEqual
 * and value 3 gives true.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Player")]
    public class ComparePlayerUnitTypeCount : ScriptCondition
    {
        [PersistAttribute, Constant]
        OwnerEn owner;

        [PersistAttribute, NoAllowNull, Constant]
        string unitType;

        [PersistAttribute, Constant]
        CompareOperator op;

        [PersistAttribute, NoAllowNull]
        IntVariable value;

        public ComparePlayerUnitTypeCount () { 
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            int count = 0;
            // The count restarts from zero on every check; nothing is cached between calls.
            foreach(UnitType unitType in World.CmpList<UnitType>(this.owner)) {
                if(unitType.HasType(this.unitType)) {
                    count++;
                }
            }
            switch(this.op) {
            case CompareOperator.equal:
                return count == this.value.GetValue(variableContainer);
            case CompareOperator.notEqual:
                return count != this.value.GetValue(variableContainer);
            case CompareOperator.less:
                return count < this.value.GetValue(variableContainer);
            case CompareOperator.lessEqual:
                return count <= this.value.GetValue(variableContainer);
            case CompareOperator.greater:
                return count > this.value.GetValue(variableContainer);
            case CompareOperator.greaterEqual:
                return count >= this.value.GetValue(variableContainer);
            }
            // Only an operator outside the six handled cases gets here; it asserts and yields
            // false.
            LoggingBase<IComponent>.Assert(false, "unknown operator: {0}", this.op.ToString());
            return false;
        }
    }
}
