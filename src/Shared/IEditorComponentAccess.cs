namespace Seltalia.Shared{
/// <summary>
/// Custom editor for a whole component.
/// </summary>
public interface IEditorComponentAccess{
	void Edit(IComponentAccess component, ITokenDump tokens, bool showHidden);
}
}
