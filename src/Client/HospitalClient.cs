/*
 * Client side of the hospital room, known remotely by the type name "Hospital".
 */
namespace Seltalia.Client
{
    public class HospitalClient : RoomWithWorkstationsClient
    {
        public override string RoomRemoteType { get { return "Hospital"; } }
    }
}
