// Stand-in for the Unity engine: the serialization callbacks, called by the stand-in around Object.Instantiate.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
