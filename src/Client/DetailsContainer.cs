/*
 * Abstract base for detail panels that are bound to an object by Init and torn down by Close.
 */
namespace Seltalia.Client
{
	public abstract class DetailsContainer : EvilBehaviour
	{
		public abstract void Init(UnityEngine.GameObject go);
		
		public abstract void Close();
	}
}
