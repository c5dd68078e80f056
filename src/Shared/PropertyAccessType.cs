/*
 * Kind of property node, simple or list element, with alias names.
 */
namespace Seltalia.Shared {
    public enum PropertyAccessType {
        Simple,
        ListElement,
        ChildOrProperty = Simple,
        ListChild = ListElement,
    }
}
