/*
 * Event hub keyed by string id: handlers register per sender and handle, Raise passes up to four
 * typed parameters, and the ClearInvalid methods drop invalid registrations.
 */
namespace Seltalia.Shared
{
    public interface IEventManager 
	{
		/// <summary>
		/// Unregister takes the same event id, sender and handle that were given to Register.
		/// </summary>
		void Register(string eventId, IValidatableObject sender, object handle, System.Delegate action, IValidatableObject target, bool serialize);

		void Unregister(string eventId, IValidatableObject sender, object handle);

		void Raise(string eventId, IValidatableObject sender);

		void Raise<P1>(string eventId, IValidatableObject sender, P1 param1);

		void Raise<P1, P2>(string eventId, IValidatableObject sender, P1 param1, P2 param2);

		void Raise<P1, P2, P3>(string eventId, IValidatableObject sender, P1 param1, P2 param2, P3 param3);

		void Raise<P1, P2, P3, P4>(string eventId, IValidatableObject sender, P1 param1, P2 param2, P3 param3, P4 param4);

		void ClearInvalidAll(bool serializableOnly);

        void ClearInvalidCheck(float timeLeft);
	}
}
