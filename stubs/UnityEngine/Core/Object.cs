// Stand-in for the Unity engine (UnityEngine.Object): the engine is the host and is not rebuilt.
namespace UnityEngine
{
	public class Object
	{
	}
}
