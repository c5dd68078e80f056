/*
 * Shared network base. An RpcPacket wraps one received byte slice and reads its ID up front;
 * Deserialize then decodes the header and parameters against the resolved target, and Handle
 * invokes that target with the fields Deserialize filled. A thread-static current-RPC marker keeps
 * the phases from nesting: each phase asserts it is empty, sets it on entry and clears it
 * afterwards. For sending, SerializeRpcHeader writes the ID and an optional stack trace into the
 * shared writer, and the caller then appends the arguments. Player slots and scene, mode and
 * settings info are kept for derived classes.
 */
using Evil;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Seltalia.Internal.Shared;
using Seltalia.Shared.LogSystem;

namespace Seltalia.Shared
{
    public abstract class NetworkShared : LoggingBase<int>
    {
        public struct RpcPacket : IDisposable
        {
            /// <summary>
            /// Marks the RPC currently being decoded or run. ThreadStatic gives each thread its own
            /// copy.
            /// </summary>
            [ThreadStatic] static RPCTargetInfo currentRpc;

            public readonly ushort RPC_ID;
            public string StackTrace;
            public RPCTargetInfo RpcTargetInfo;
            public int EntityID;
            public object[] Parameters;

            public readonly SharedArray<byte>.Slice data;
            Player sendingPlayer;

            public RpcPacket(SharedArray<byte>.Slice data, Player sendingPlayer)
            {
                // The ID is read little-endian from the first two bytes: bytes 0x34, 0x12 give
                // 0x1234. The slice must hold at least two bytes.
                this.RPC_ID = (ushort)(data[0] | data[1] << 8);
                this.StackTrace = null;
                this.RpcTargetInfo = null;
                this.EntityID = 0;
                this.Parameters = null;

                this.data = data;
                this.sendingPlayer = sendingPlayer;
            }

            public static RPCTargetInfo CurrentRpc
            {
                get { return currentRpc; }
            }

            public static RpcPacket Null { get { return new RpcPacket(); } }
            public bool NotNull { get { return this.data.NotNull; } }

            /// <summary>
            /// Disposes the underlying slice, so call it only after Deserialize has finished
            /// reading the data.
            /// </summary>
            public void Dispose()
            {
                this.data.Dispose();
            }

            public void Deserialize(RPCTargetInfo rpcTargetInfo)
            {
                this.RpcTargetInfo = rpcTargetInfo;

                // When no target was found, this logs and returns early, leaving Parameters null
                // and the marker untouched.
                Logging.Assert(false, LogModuleEn.Network, 0, this.RpcTargetInfo != null, "Could not find RPCTarget for RPC_ID: {0}", this.RPC_ID);
                if (this.RpcTargetInfo == null)
                {
                    return;
                }
                
                Logging.Assert(CurrentRpc == null, "Cannot handle RPC: {0} because we're already working on RPC: {1}", rpcTargetInfo, CurrentRpc);
                // The marker is set for the duration of decoding, so any code reached while
                // parsing sees this RPC through CurrentRpc.
                currentRpc = rpcTargetInfo;

                using (var stream = new SharedArrayStream(this.data))
                using (var inStream = new BinaryReader(stream))
                {
                    ProfilerShared.Start(ProfilerType.ClientHandleRPC, "Content");
                    try
                    {
                        // The stream starts at byte 0, so the ID is read again through the
                        // serializer and compared with the value taken in the constructor. A
                        // mismatch is only logged, and decoding carries on.
                        var check_rpc_id = Factory<ushort>.Instance.Deserialize(inStream);
                        if (check_rpc_id != this.RPC_ID)
                        {
                            Logging.Assert(false, LogModuleEn.Network, (int)rpcTargetInfo.RPC_ID, check_rpc_id == this.RPC_ID,
                                "Factory<short>.Deserialize doesn't match ShortSerializer.Peek -- did endianess change? Cannot happen, call Alex...");
                        }
                        // Wire order after the ID is the sender's stack trace, then the entity ID
                        // (only for instance methods), then the target's parameters. The first two
                        // match what SerializeRpcHeader writes.
                        this.StackTrace = Factory<string>.Instance.Deserialize(inStream);
                        if (!this.RpcTargetInfo.MethodInfo.IsStatic)
                        {
                            this.EntityID = Factory<int>.Instance.Deserialize(inStream);
                        }
                        this.Parameters = this.RpcTargetInfo.Deserialize(inStream, this.sendingPlayer);
                    }
                    finally
                    {
                        ProfilerShared.Stop(ProfilerType.ClientHandleRPC, "Content");
                    }
                }

                // Decoding must not have changed the marker. Clearing it lets Handle set it again.
                Logging.Assert(CurrentRpc == rpcTargetInfo, "CurrentRPC is not our target info: {0} != {1}", CurrentRpc, rpcTargetInfo);
                currentRpc = null;
            }

            public void Handle()
            {
                try
                {
                    Logging.Assert(CurrentRpc == null, "Cannot handle RPC: {0} because we're already working on RPC: {1}", this.RpcTargetInfo, CurrentRpc);
                    currentRpc = this.RpcTargetInfo;

                    // EntityID is 0 for static targets, because Deserialize reads it only for
                    // instance methods.
                    this.RpcTargetInfo.Handle(this.EntityID, this.Parameters);
                }
                catch (Exception e)
                {
                    // Exceptions from the handler are logged rather than rethrown, so they do not
                    // propagate to the caller. The log adds the RPC ID, the target name, the
                    // entity when it is nonzero, and the sender's stack trace.
                    Logging.Error(this.EntityID,
                        e.ModifyMessage(string.Format("Error handling RPC [{0}] {1}{2} ServerStack:\n{3} (End of Serverstack)",
                            this.RPC_ID,
                            this.RpcTargetInfo.Name,
                            this.EntityID != 0 ? " for EntityId: " + this.EntityID : string.Empty,
                            this.StackTrace)));
                }
                finally
                {
                    Logging.Assert(CurrentRpc == this.RpcTargetInfo, "CurrentRPC is not our target info: {0} != {1}", CurrentRpc, this.RpcTargetInfo);
                    // Cleared in finally, so the marker is reset even when the handler throws.
                    currentRpc = null;
                }
            }
        }

        /// <summary>
        /// The start time is captured at type initialization. The stamp is the milliseconds elapsed
        /// since then, cast to uint, whose range covers about 49.7 days.
        /// </summary>
        static DateTime startTime = DateTime.Now;
        public static uint GetTimeStamp()
        {
            return (uint)(DateTime.Now - startTime).TotalMilliseconds;
        }

        public struct PlayerInfo
        {
            public string PlayerName;
            public ulong UniqueID;
            public bool IsHostingPlayer;
            public PlayerFaction Faction;
            public int ColorIndex;
            public bool IsReadyInLobby;
            public bool HasLoadedGame;

            public override string ToString()
            {
                // A zero UniqueID marks an unused slot, which is also what the default value
                // returned by GetPlayerSlot looks like.
                if (this.UniqueID == 0)
                {
                    return "Empty";
                }
                // Example: a hosting player named P1 with ID 5 and faction X prints "Host: P1 [5]
                // (X)".
                return string.Format("{3}{0} [{1}] ({2})", this.PlayerName, this.UniqueID, this.Faction, this.IsHostingPlayer ? "Host: " : string.Empty);
            }
        }

        protected MemoryStream memoryStream;
        protected BinaryWriter outStream;
        /// <summary>
        /// Each instance gets its own 1 MiB dynamic shared buffer.
        /// </summary>
        protected SharedArray<byte> storage = SharedArray<byte>.CreateDynamic(1024 * 1024 * 1, executable: true);
        public List<SceneInfo> AvailableScenes = new List<SceneInfo>();
        public SceneInfo QuickgameScene { get; protected set; }
        public SceneInfo CurrentScene { get; protected set; }
        public GameMode CurrentGameMode { get; protected set; }
        public GameSettings CurrentGameSettings { get; protected set; }

        /// <summary>
        /// There are four fixed slots. Empty slots stay at their default, with UniqueID 0.
        /// </summary>
        protected PlayerInfo[] playerSlots = new PlayerInfo[4];
        /// <summary>
        /// Returns the array itself, not a copy, so callers can change slots in place.
        /// </summary>
        public PlayerInfo[] PlayerSlots { get { return this.playerSlots; } }
        
        /// <summary>
        /// Linear scan that returns a copy of the first slot with a matching ID, or an empty
        /// PlayerInfo if none matches. Passing 0 matches the first empty slot.
        /// </summary>
        public PlayerInfo GetPlayerSlot(ulong uniqueId)
        {
            for (int i = 0; i < this.playerSlots.Length; i++)
            {
                if (this.playerSlots[i].UniqueID == uniqueId)
                {
                    return this.playerSlots[i];
                }
            }

            return new PlayerInfo();
        }

        public BinaryWriter SerializeRpcHeader(ushort rpcID)
        {
            // The assert flags a writer that was left unsent. SetLength(0) truncates the stream
            // and also moves Position back to 0, so the new header starts a fresh message instead
            // of being appended to the old one.
            Logging.Assert(true, LogModuleEn.Network, 0, this.memoryStream.Position == 0, "Our memorystream is not reset, did you call SerializeRpcHeader() twice without calling Send() inbetween?");
            if (this.memoryStream.Position > 0)
            {
                this.memoryStream.SetLength(0);
            }

            Factory<ushort>.Instance.SerializeComplete(rpcID, this.outStream); // header [ID]
            string stack = null;
            // RPC IDs 259 and 260 send a null stack trace. Every other RPC carries the sender's
            // Environment.StackTrace, which Handle prints in its error message.
            if (rpcID != 259 && rpcID != 260)
            {
                stack = Environment.StackTrace;
            }
            Factory<string>.Instance.SerializeComplete(stack, this.outStream);

            // The caller appends its arguments to this writer. For instance-method targets, the
            // receiver expects the entity ID next.
            return this.outStream;
        }
    }
}
