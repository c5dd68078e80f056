namespace Seltalia.Shared {
    /// <summary>
    /// Custom editor for a property; drawLabel decides whether the label is drawn.
    /// </summary>
    public interface IEditorAccess {
        void Edit(IPropertyAccess value, ITokenDump tokens, bool drawLabel);
    }

    /// <summary>
    /// Custom editor for values of type T; TypeUtilsCaches maps T to the implementing type.
    /// </summary>
    public interface IEditorAccess<T> : IEditorAccess {
    }
}
