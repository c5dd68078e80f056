// Stand-in for the Unity engine: the code names these namespaces in using directives but none of their
// types, so each holds only a marker that keeps the namespace in being.
namespace UnityEngine.Networking
{
	internal static class NamespaceMarker
	{
	}
}

namespace UnityEngine.Sprites
{
	internal static class NamespaceMarker
	{
	}
}
