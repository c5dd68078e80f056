/*
 * Tree node holding a string value, with list-style adding and reordering of children.
 */
namespace Seltalia.Shared {
    public interface IPropertyAccess : IChildAccess {
        string Value {get;set;}
        IPropertyAccess AddChild();
        void MoveChildIndex(int fromIndex, int toIndex);

        PropertyAccessType PropertyType {get;}
    }
}
