namespace Seltalia.Shared{
/// <summary>
/// Custom editor for a whole component.
/// </summary>
public interface IEditorComponentAccess{
	void Edit(IComponentAccess component, ITokenDump tokens, bool showHidden);
}

/// <summary>
/// Custom editor for components of type T; TypeUtilsCaches maps T to the implementing type.
/// </summary>
public interface IEditorComponentAccess<T> : IEditorComponentAccess{
}
}
