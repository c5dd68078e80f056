/*
 * Client side of the conjuration hall, known remotely by the type name "ConjurationHall".
 */
namespace Seltalia.Client
{
	public class ConjurationHallClient : RoomWithWorkstationsClient
	{
        public override string RoomRemoteType { get { return "ConjurationHall"; } }
	}
}
