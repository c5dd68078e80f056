/*
 * Tree access to a property or component node: id, parent, children with and without inherited
 * ones, attributes, static and dynamic type, plus remove and revert; a component node adds its
 * owning entity.
 */
using System;
using System.Collections.Generic;
namespace Seltalia.Shared {
    public interface IChildAccess {
        string Id {get;}

        bool IsInherited {get;}
        IEnumerable<IPropertyAccess> Childs {get; }
        IEnumerable<IPropertyAccess> NonInheritedChilds { get; }
        IPropertyAccess Get(string id);
        
        IChildAccess Parent {get;}
        IEnumerable<System.Attribute> Attributes {get;}

        Type Type {get;}
        Type DynamicType {get; set;}

        bool Remove();
        void Revert();
    }

    public interface IComponentAccess : IChildAccess {
        IEntityAccess Entity {get;}
    }
}
