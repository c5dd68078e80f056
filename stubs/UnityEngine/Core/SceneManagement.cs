// Stand-in for the Unity engine: the code names UnityEngine.SceneManagement in using directives but none of its
// types; this marker keeps the namespace in being.
namespace UnityEngine.SceneManagement
{
	internal static class NamespaceMarker
	{
	}
}
