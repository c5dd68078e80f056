/*
 * Editable view of an entity: name, id, owner, abstract flag, and components and child entities,
 * each listed with and without inherited ones, plus removed ids that can be restored.
 */
using System;
using System.Collections.Generic;

namespace Seltalia.Shared {
    public interface IEntityAccess {
        string Name {get;set;}
        int EntityId {get;}

        IEnumerable<IComponentAccess> Components {get;}
        IEnumerable<IComponentAccess> NonInheritedComponents {get;}
        IEnumerable<string> RemovedComponents {get;}
        void AddComponent(System.Type componentType);
        void UnremoveComponent(string id);

        IEntityAccess Parent {get;}
        IEnumerable<IEntityAccess> Childs {get; }
        IEnumerable<IEntityAccess> NonInheritedChilds { get; }
        IEnumerable<string> RemovedChilds {get;}


        IEntityAccess AddChild(string name);
        void RemoveFromParent();
        void UnremoveChild(string id);
       
        void MoveChild(IEntityAccess child, int delta);


        IEntityAccess Include {get;}

        OwnerEn Owner {get;set;}
        bool IsAbstract {get;set;}

        /// <summary>
        /// Server is the IServerAccess this entity belongs to, used for further lookups and
        /// creation.
        /// </summary>
        IServerAccess Server {get;}

        bool IsInherited { get; }
    }
}
