namespace Seltalia.Shared {
    /// <summary>
    /// Custom editor for a property; drawLabel decides whether the label is drawn.
    /// </summary>
    public interface IEditorAccess {
        void Edit(IPropertyAccess value, ITokenDump tokens, bool drawLabel);
    }
}
