/*
 * Immediate action that combines two float variables with a chosen binary operator and writes the
 * result into a destination variable. For example, a=7 and b=2 with minus stores 5.
 */
using System;
using System.ComponentModel;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Action
{
    [Category("Variable")]
    public class FloatOperation : ScriptActionImmediate
    {
        [NoAllowNull, PersistAttribute]
        FloatVariable a;

        [PersistAttribute]
        BinaryOperator op;

        [NoAllowNull, PersistAttribute]
        FloatVariable b;

        [NoConstant, NoAllowNull, PersistAttribute]
        FloatVariable destination;

        public FloatOperation (){
        }

        public override void Perform (ScriptActivity parent){
            // Both operands are read from the activity's variable scope before the switch.
            float aOp = this.a.GetValue(parent);
            float bOp = this.b.GetValue(parent);

            // An operator outside these four cases leaves destination unchanged. Division follows
            // float rules, so b=0 gives infinity or NaN instead of throwing.
            switch (this.op) {

                    case BinaryOperator.plus:
                        this.destination.SetValue(parent, aOp + bOp);
                        break;

                    case BinaryOperator.minus:
                        this.destination.SetValue(parent, aOp - bOp);
                        break;

                    case BinaryOperator.times:
                        this.destination.SetValue(parent, aOp * bOp);
                        break;

                    case BinaryOperator.dividedBy:
                        this.destination.SetValue(parent, aOp / bOp);
                        break;
                            }
        }
    }
}
