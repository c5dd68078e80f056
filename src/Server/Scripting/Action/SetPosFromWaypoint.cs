/*
 * Immediate action that writes the current world position of a waypoint's entity, read from its
 * Location component, into a position variable each time it runs.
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
    public class SetPosFromWaypoint : ScriptActionImmediate {
        [NoAllowNull, PersistAttribute]
        Waypoint source;

        [NoConstant, NoAllowNull, PersistAttribute]
        PosVariable destination;

        public SetPosFromWaypoint () {
        }

        public override void Perform(ScriptActivity parent) {
            this.destination.SetValue(parent, this.source.Entity.Cmp<Location>().Position);
        }
    }
}
