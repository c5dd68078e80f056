/*
 * Abstract network player. It holds identity, lobby state (faction, color, ready, loaded) and a
 * RakNetNetwork reference, while subclasses supply the actual sending and receiving through
 * serverSend and serverRecv. The virtual members default to a human, unconnected player with zero
 * ping, zero idle time and empty statistics, and subclasses override what applies to them. Every
 * assignment to Name passes through NameSanityCheck, including the empty string set in the
 * constructor. A nested statistics struct turns transport counters into readable text lines.
 */
using System;
using RakNet;

namespace Seltalia.Shared
{
    public abstract partial class Player : IDisposable
    {
        /// <summary>
        /// Snapshot of per-connection transport counters, copied by value. The base GetStats
        /// returns it with every field zero.
        /// </summary>
        public struct PlayerNetworkStatistics
        {
            public byte PlayerId;

            public int PingLast;
            public int PingAvr;
            public int PingMin;

            public float PacketLoss1s;
            public float PacketLossTotal;

            public ulong Sent1s;
            public ulong SentTotal;
            public ulong Recv1s;
            public ulong RecvTotal;

            public bool CongestionControlLimitActive;
            public ulong CongestionControlLimitInBytesPerSecond;

            public bool OutgoingBandwidthLimitActive;
            public ulong OutgoingBandwidthLimitInBytesPerSecond;

            public ulong ResendBufferBytes;
            public uint ResendBufferMessages;

            public ulong SendBufferBytes;
            public uint SendBufferMessages;

            public int LastKnownLagInMs;
            public long TimeInMsSinceLastMessageFetched;

            public string TrafficToString(bool useKBinsteadOfByte)
            {
                // Dividing by 1024 converts bytes to kb with integer division: SentTotal 5000
                // prints as 4kb, and any total below 1024 prints as 0.
                ulong divisor = (ulong)(useKBinsteadOfByte ? 1024 : 1);
                string unitString = useKBinsteadOfByte ? "kb" : "b";

                // The placeholders are reordered: {1} and {2} are totals, {3} and {4} are
                // per-second values, each padded to width 4.
                return string.Format("Sent: {1,4}{0}, {3,4}{0}/s;   Recv: {2,4}{0}, {4,4}{0}/s",
                    unitString,
                    this.SentTotal / divisor, this.RecvTotal / divisor, this.Sent1s / divisor, this.Recv1s / divisor);
            }

            public string PacketLossToString()
            {
                // Fractions are multiplied by 100 to give percent: 0.025 prints as 2.5%.
                return string.Format("Packet loss (total; 1s): {0,3}%; {1,3}%", PacketLossTotal * 100, this.PacketLoss1s * 100);
            }

            public string LimitsToString(bool useKBinsteadOfByte)
            {
                ulong divisor = (ulong)(useKBinsteadOfByte ? 1024 : 1);
                string unitString = useKBinsteadOfByte ? "kb" : "b";

                // An asterisk after a limit marks it as active. Inactive limits print their value
                // with no marker.
                return string.Format("Congestion control limit in {0}/s: {1,4}{2,1}  Bandwidth limit in {0}/s: {3,4}{4,1}",
                    unitString,
                    this.CongestionControlLimitInBytesPerSecond / divisor, this.CongestionControlLimitActive ? "*" : string.Empty,
                    this.OutgoingBandwidthLimitInBytesPerSecond / divisor, this.OutgoingBandwidthLimitActive ? "*" : string.Empty);
            }

            public string BuffersToString(bool useKBinsteadOfByte)
            {
                ulong divisor = (ulong)(useKBinsteadOfByte ? 1024 : 1);
                string unitString = useKBinsteadOfByte ? "kb" : "b";

                return string.Format("Send buffer: {1,6}{0}; {2} mesages;   Resend buffer: {3,6}{0}; {4} messages",
                    unitString,
                    this.SendBufferBytes / divisor, this.SendBufferMessages, this.ResendBufferBytes / divisor, this.ResendBufferMessages);
            }
        }

        public const int PLAYER_NAME_MAX_LENGTH = 20;
        protected ulong uniqueID;
        public OwnerEn Owner;
        public PlayerFaction Faction;
        public int ColorIndex;
        public bool IsReadyInLobby;
        public bool HasLoadedGame;
        protected RakNetNetwork network;
        protected string name;
        protected ulong launcherId;
        public bool IsHostingPlayer;

        /// <summary>
        /// The trim set applies only to the ends of a name. The removal set covers ASCII control
        /// characters plus Unicode non-breaking, fixed-width and zero-width spaces and the
        /// byte-order mark.
        /// </summary>
        public readonly static char[] PLAYER_NAME_TRIM_CHARACTERS = new char[]{ ' ', '\t' };
        public readonly static char[] PLAYER_NAME_REMOVE_CHARACTERS = new char[] {
                '\t', '\0', '\x0007', '\b', '\f', '\n', '\r', '\t', '\v', 		// ASCII control characters
				'\x00a0', '\x2000', '\x2001', '\x2002', '\x2003', '\x2004', '\x2005', '\x2006', '\x2007', '\x2008', '\x2009', '\x200a', '\x200b', '\x202f', '\x205f', '\x3000', '\xfeff'	// Unicode control characters
			};

        protected Player(RakNetNetwork network)
        {
            this.network = network;
            // This goes through the virtual Name setter, so a subclass override of Name runs here
            // before the subclass constructor body has run.
            this.Name = string.Empty;
        }

        public ulong UniqueID
        {
            get { return this.uniqueID; }
            // Only code in the same assembly can assign the ID.
            internal set { this.uniqueID = value; }
        }
        public virtual bool IsHuman { get { return true; } }
        public virtual bool IgnoreDisconnect
        {
            get { return false; }
            // The setter discards the value, so IgnoreDisconnect stays false unless a subclass
            // overrides it.
            set { }
        }

        public virtual void Dispose() { }

        public virtual string Name
        {
            get { return name; }
            set { this.name = NameSanityCheck(value); }
        }

        public virtual ulong LauncherId 
        {
            get { return launcherId; }
            set { this.launcherId = value; }
        }
        
        public virtual long TimeInMsSinceLastMessageFetched
        {
            get { return 0; }
        }

        public virtual void Disconnect() { }
        /// <summary>
        /// Transport hooks each concrete player must implement: sending a whole message with RakNet
        /// priority, reliability and channel, and receiving the next message as raw bytes.
        /// </summary>
        public abstract void serverSend(byte[] msg, PacketPriority priority, PacketReliability reliability, byte channel);
        public abstract byte[] serverRecv();
        
        public virtual bool IsConnectedToGameServer { get { return false; } }
        public virtual int GetAvrPing() { return 0; }        
        public virtual PlayerNetworkStatistics GetStats() { return new PlayerNetworkStatistics(); }
        
        public override string ToString()
        {
            // Example: "P1 [7] (X, Y)" lists the name, UniqueID, faction and owner.
            return string.Format("{0} [{1}] ({2}, {3})", this.Name, this.UniqueID, this.Faction, this.Owner);
        }

        /// <summary>
        /// Starts as an empty array rather than null.
        /// </summary>
        public PlayerFaction[] AvailableFactions = new PlayerFaction[0];
        public virtual void ClearMessageQueues() { }
    }
}
