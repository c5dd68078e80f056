/*
 * Client side of the armory room, known remotely by the type name "Armory".
 */
namespace Seltalia.Client
{
	public class ArmoryClient : RoomWithWorkstationsClient
	{
        public override string RoomRemoteType { get { return "Armory"; } }
	}
}
