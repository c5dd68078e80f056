/*
 * Client side of the final resting place room, known remotely by the type name
 * "FinalRestingPlace".
 */
namespace Seltalia.Client
{
	public class FinalRestingPlaceClient : RoomWithWorkstationsClient
	{
        public override string RoomRemoteType { get { return "FinalRestingPlace"; } }
	}
}
