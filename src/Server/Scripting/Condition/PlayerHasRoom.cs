/*
 * Condition that is true when the owner has at least one component of the configured room type in
 * the world, or when it has none if has is false.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Seltalia.Shared;
using Seltalia.Server;
using Seltalia.Server.Scripting;
using SeltaliaAsync.Evil;

namespace Seltalia.Server.Scripting.Condition
{
    [Category("Player")]
    public class PlayerHasRoom : ScriptCondition
    {
        [PersistAttribute, Constant]
        OwnerEn owner;

        [PersistAttribute, NoAllowNull, Constant, NeedsInterfaceOrBase(typeof(IRoom)), NeedsInterfaceOrBase(typeof(IComponent))]
        Type room;

        [PersistAttribute, Constant]
        bool has = true;

        public PlayerHasRoom () {
        }

        public override bool CheckCondition(ScriptVariableContainer variableContainer) {
            return !has ^ World.CmpList(this.room, this.owner).Any();
        }
    }
}
