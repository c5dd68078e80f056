/*
 * Immediate action that copies the entity held by one entity variable into another; a null source
 * value is copied as is, which clears the destination.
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
    public class SetEntityValue : ScriptActionImmediate {
        [NoAllowNull, PersistAttribute]
        EntityVariable source;

        [NoConstant, NoAllowNull, PersistAttribute]
        EntityVariable destination;


        public SetEntityValue () {
        }

        public override void Perform (ScriptActivity parent){
            Entity value = this.source.GetValue(parent);
            this.destination.SetValue(parent, value);
        }
    }
}
