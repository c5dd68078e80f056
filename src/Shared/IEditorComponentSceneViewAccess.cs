/*
 * Component editor that can also draw into the scene view.
 */
namespace Seltalia.Shared {
	public interface IEditorComponentSceneViewAccess : IEditorComponentAccess
	{
		void DrawSceneView(IComponentAccess value, ITokenDump tokens);
	}
}
