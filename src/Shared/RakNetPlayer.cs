using UnityEngine;
using System;
using System.Text;

namespace Seltalia.Shared
{
    public class RakNetPlayer : Player
    {
        internal RakNetPlayer(RakNetNetwork network, ulong guid)
            : base(network)
        {
            this.guid = new RakNet.RakNetGUID(guid);

            UniqueID = guid;
        }

        #region network

        public override string Name   // RakNetPlayer does internal RPC if we're on the RakNetClient to sync with the server
        {
            get { return base.Name; }
            set
            {
                base.Name = value;

                if (network is RakNetClient)
                {
                    (network as RakNetClient).Send(RakNetNetwork.UserPackets.ChangeName, Encoding.UTF8.GetBytes(name));
                }
            }
        }

        public override ulong LauncherId    // RakNetPlayer does internal RPC if we're on the RakNetClient to sync with the server
        {
            get { return base.LauncherId; }
            set
            {
                LoggingBase<int>.Assert(value.GetType() == typeof(ulong));

                base.LauncherId = value;

                if (network is RakNetClient)
                {
                    (network as RakNetClient).Send(RakNetNetwork.UserPackets.SetLauncherId, BitConverter.GetBytes(value));
                }
            }
        }

        public override bool IgnoreDisconnect { get { return ignoreDisconnect; } set { ignoreDisconnect = value; } }

        public override void Disconnect()
        {
            if (network is RakNetServer)
            {
                (network as RakNetServer).DisconnectClient(this);
            }
            else
            {
                LoggingBase<int>.Fail("RakNetPlayer.Disconnect() isn't implemented for RakNetClient");
            }
        }

        internal RakNet.RakNetGUID guid;

        private long timeInMsOfLastMessageFetched; // The DateTime when the last message was fetched
        public long TimeInMsOfLastMessageFetched
        {
            get { return timeInMsOfLastMessageFetched; }
        }

        public override long TimeInMsSinceLastMessageFetched
        {
            get { return DateTime.Now.Ticks / 10000 - timeInMsOfLastMessageFetched; }
        }

        private bool ignoreDisconnect;

        public long clientRecvCounter;
        public long clientRecvBytes;

        public long serverSendCounter;
        public long serverSendBytes;

        public override byte[] serverRecv()
        {
            byte[] data = (network as RakNetServer).Receive(guid);
            if (data != null) { timeInMsOfLastMessageFetched = DateTime.Now.Ticks / 10000; }
            return data;
        }

        public override void serverSend(byte[] msg, RakNet.PacketPriority priority, RakNet.PacketReliability reliability, byte channel)
        {
            serverSendCounter++;
            serverSendBytes += msg.LongLength;
            (network as RakNetServer).Send(guid, msg, priority, reliability, channel);
        }

        public override bool IsConnectedToGameServer
        {
            get
            {
                return (network as RakNetClient).IsConnectedToGameServer;
            }
        }
        #endregion

        #region network stats

        public string RakNetStatsToString()
        {
            string s;
            RakNet.RakNetStatistics statistics;

            if (network is RakNetServer)
            {
                statistics = network.Peer.GetStatistics(network.Peer.GetSystemAddressFromGuid(guid));
            }
            else
            {
                statistics = network.Peer.GetStatistics(network.Peer.GetSystemAddressFromGuid(new RakNet.RakNetGUID((network as RakNetClient).GameServerGUID)));
            }

            RakNet.RakNet.StatisticsToString(statistics, out s, int.MaxValue);

            return s;
        }

        public override int GetAvrPing()
        {   // Note: The RakNet AreaOrGUID constructor overwrites the const UNASSIGNED_SYSTEM_ADDRESS with AddressOrGUID::systemAddress!? :-/ so we need to do the cast manually

            if (network is RakNetServer)
            {
                return network.Peer.GetAveragePing(guid);
            }
            else
            {
                return network.Peer.GetAveragePing(new RakNet.RakNetGUID((network as RakNetClient).GameServerGUID));
            }
        }

        public override PlayerNetworkStatistics GetStats()
        {
#if (DEBUG)
            LoggingBase<int>.Assert(network.Peer != null, "No network.Peer - this should never happen, did you forget to null this player?");
#endif

            PlayerNetworkStatistics pns = new PlayerNetworkStatistics();

            if (network.Peer == null)
            {
                return pns;
            }

            pns.TimeInMsSinceLastMessageFetched = TimeInMsSinceLastMessageFetched;

            RakNet.RakNetStatistics statistics;
            if (network is RakNetServer)
            {
                pns.PingLast = network.Peer.GetLastPing(guid);
                pns.PingAvr = network.Peer.GetAveragePing(guid);
                pns.PingMin = network.Peer.GetLowestPing(guid);
                statistics = network.Peer.GetStatistics(network.Peer.GetSystemAddressFromGuid(guid));
            }
            else
            {
                var serverGuid = new RakNet.RakNetGUID((network as RakNetClient).GameServerGUID);
                pns.PingLast = network.Peer.GetLastPing(serverGuid);
                pns.PingAvr = network.Peer.GetAveragePing(serverGuid);
                pns.PingMin = network.Peer.GetLowestPing(serverGuid);
                statistics = network.Peer.GetStatistics(network.Peer.GetSystemAddressFromGuid(serverGuid));
            }

            LoggingBase<int>.Assert(statistics != null, "Couldn't get RakNetStatistics. Did you use the right SystemAddress?");

            if (statistics == null)
            {
                return pns;
            }

            pns.PacketLoss1s = statistics.packetlossLastSecond;
            pns.PacketLossTotal = statistics.packetlossTotal;

            pns.Sent1s = statistics.valueOverLastSecond[(int)RakNet.RNS_PER_SECOND_METRICS.ACTUAL_BYTES_SENT];
            pns.SentTotal = statistics.runningTotal[(int)RakNet.RNS_PER_SECOND_METRICS.ACTUAL_BYTES_SENT];
            pns.Recv1s = statistics.valueOverLastSecond[(int)RakNet.RNS_PER_SECOND_METRICS.ACTUAL_BYTES_RECEIVED];
            pns.RecvTotal = statistics.runningTotal[(int)RakNet.RNS_PER_SECOND_METRICS.ACTUAL_BYTES_RECEIVED];

            pns.CongestionControlLimitActive = statistics.isLimitedByCongestionControl;
            pns.CongestionControlLimitInBytesPerSecond = statistics.BPSLimitByCongestionControl;
            pns.OutgoingBandwidthLimitActive = statistics.isLimitedByOutgoingBandwidthLimit;
            pns.OutgoingBandwidthLimitInBytesPerSecond = statistics.BPSLimitByOutgoingBandwidthLimit;

            pns.ResendBufferBytes = statistics.bytesInResendBuffer;
            pns.ResendBufferMessages = statistics.messagesInResendBuffer;

            // Send buffer
            pns.SendBufferBytes = 0;
            pns.SendBufferMessages = 0;
            for (int i = 0; i < 4; i++)
            {
                pns.SendBufferMessages += statistics.messageInSendBuffer[i];
                pns.SendBufferBytes += (ulong)statistics.bytesInSendBuffer[i];
            }

            return pns;
        }
        #endregion
    }
}
