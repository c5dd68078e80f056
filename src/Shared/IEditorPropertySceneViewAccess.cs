/*
 * Property editor that can also draw the property in the scene view.
 */
namespace Seltalia.Shared {
	public interface IEditorPropertySceneViewAccess : IEditorAccess {
		void DrawSceneView(IPropertyAccess value, ITokenDump tokens);
	}
}
