// Stand-in for the Unity engine: UnityEngine.SceneManagement; scenes load through StandIn.Engine like Application.LoadLevel.
namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			StandIn.Engine.RequestLevel(sceneName);
		}
	}
}
