using Seltalia.Shared;

namespace Seltalia.Client
{
    /// <summary>
    /// Area where rooms cannot be placed; it shows the global ring menu instead of a room menu.
    /// </summary>
    public class NoRoomAllowedClient : RoomClient
    {
        public override string RoomRemoteType { get { return "NoRoomAllowed"; } }

        //show normal ring menu while infront
        public override RingMenuItemClient[] GetRingMenu()
        {
            return RingMenuManagerClient.Instance.GetRingMenu();
        }

        /// <summary>
        /// Left empty on purpose, so the base room-centre handling never runs here.
        /// </summary>
        protected override void CheckRoomCenter()
        {
            //dont interfere with the the gui
        }
    }
}
