/*
 * Two immediate script actions that read an entity variable and add it to, or remove it from, a
 * list variable in the running script's scope. A null entity is skipped, so the list stays
 * unchanged; the list field is marked NoConstant because it is the one being written.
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
    public class AddEntityToList : ScriptActionImmediate {
        [NoAllowNull, PersistAttribute]
        EntityVariable entity;

        [NoConstant, NoAllowNull, PersistAttribute]
        EntityListVariable entityList;


        public AddEntityToList () {
        }

        public override void Perform (ScriptActivity parent){
            Entity entity = this.entity.GetValue(parent);
            if (entity != null)
                this.entityList.AddEntity(parent, entity);
        }
    }

    [Category("Variable")]
    public class RemoveEntityFromList : ScriptActionImmediate {
        [NoAllowNull, PersistAttribute]
        EntityVariable entity;

        [NoConstant, NoAllowNull, PersistAttribute]
        EntityListVariable entityList;


        public RemoveEntityFromList () {
        }

        /// <summary>
        /// Mirrors AddEntityToList.Perform: a null entity is a no-op, not an error.
        /// </summary>
        public override void Perform (ScriptActivity parent){
            Entity entity = this.entity.GetValue(parent);
            if (entity != null)
                this.entityList.RemoveEntity(parent, entity);
        }
    }
}
