/*
 * Immediate action that copies a tile value from one tile variable into another in the running
 * script's scope; the destination must be a variable, not a constant.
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
    public class SetTileValue : ScriptActionImmediate {
        [NoAllowNull, PersistAttribute]
        TileVariable source;

        [NoConstant, NoAllowNull, PersistAttribute]
        TileVariable destination;

        public SetTileValue () {
        }

        public override void Perform (ScriptActivity parent){
            Tile value = this.source.GetValue(parent);
            this.destination.SetValue(parent, value);
        }
    }
}
