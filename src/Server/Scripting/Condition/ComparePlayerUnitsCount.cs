/*
 * Condition that counts an owner's hired units through their HiringInfo components and compares
 * the count with an integer variable. With onlyAliveOnes set, units whose Combat reports dead are
 * skipped. So 5 hired with 2 dead, op equal and value 3 gives true; with the flag cleared the
 * count is 5.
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
    public class ComparePlayerUnitsCount : ScriptCondition
    {
        [PersistAttribute, Constant]
        OwnerEn owner;

        [PersistAttribute, Constant]
        CompareOperator op;

        [PersistAttribute, NoAllowNull]
        IntVariable value;

        [PersistAttribute, Constant]
        bool onlyAliveOnes = true;

        public ComparePlayerUnitsCount () { }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            int count = 0;
            foreach(HiringInfo hiringInfo in World.CmpList<HiringInfo>(this.owner)) {
                // When onlyAliveOnes is true, each hired entity is expected to have a Combat
                // component, since the Cmp result is dereferenced directly.
                if(this.onlyAliveOnes && hiringInfo.Entity.Cmp<Combat>().IsDead()) {
                    continue;
                }
                count++;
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
            // Only an operator outside the six handled cases gets here.
            LoggingBase<IComponent>.Assert(false, "unknown operator: {0}", this.op.ToString());
            return false;
        }
    }
}
