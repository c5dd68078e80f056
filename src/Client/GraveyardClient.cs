/*
 * Client side of the graveyard room, known remotely by the type name "Graveyard".
 */
namespace Seltalia.Client
{
	public class GraveyardClient : RoomWithWorkstationsClient
	{
        public override string RoomRemoteType { get { return "Graveyard"; } }
	}
}
